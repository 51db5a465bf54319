using System;
using System.Runtime.Serialization;

namespace Pinboard.DataModel
{
    /// <summary>
    /// A reaction on a note: its kind (Type, e.g. "Emoji") and its content (the emoji). Two reactions
    /// with the same kind and content are equal, so a copy stands for the original.
    /// </summary>
    [DataContract]
    [Serializable]
    public class ReactionObject : ICloneable
    {
        [DataMember]
        public string Type { get; set; }

        [DataMember]
        public string Content { get; set; }

        public object Clone()
        {
            return new ReactionObject { Type = Type, Content = Content };
        }

        public override bool Equals(object obj)
        {
            return obj is ReactionObject other && other.Type == Type && other.Content == Content;
        }

        public override int GetHashCode()
        {
            return ((Type ?? "").GetHashCode() * 397) ^ (Content ?? "").GetHashCode();
        }
    }
}
