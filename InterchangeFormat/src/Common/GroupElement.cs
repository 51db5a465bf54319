using System;
using System.Collections.Generic;

namespace InterchangeFormat.Common
{
    /// <summary>
    /// A group (stack) of elements; IsCollapsed when the group shows only its top element.
    /// </summary>
    [Serializable]
    public class GroupElement : AbstractElement
    {
        public List<AbstractElement> Elements { get; set; } = new List<AbstractElement>();

        public bool IsCollapsed { get; set; }

        public void Add(AbstractElement element)
        {
            Elements.Add(element);
        }
    }
}
