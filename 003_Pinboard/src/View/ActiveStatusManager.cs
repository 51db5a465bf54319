using System.Collections.Generic;
using System.Linq;
using InputFramework.WPFDevices;

namespace Pinboard.View
{
    /// <summary>
    /// Keeps the viewer each user works on. A viewer stops being active when its user turns to
    /// another viewer or to the empty wall; it then leaves edit mode.
    /// </summary>
    public class ActiveStatusManager
    {
        private readonly Dictionary<InteractingUser, MetaViewer> _activeViewers = new Dictionary<InteractingUser, MetaViewer>();

        public void SetViewerActive(InteractingUser user, MetaViewer viewer)
        {
            if (_activeViewers.TryGetValue(user, out var previous))
            {
                if (ReferenceEquals(previous, viewer))
                {
                    return;
                }

                SetViewerInactive(user);
            }

            _activeViewers[user] = viewer;
        }

        public void SetViewerInactive(InteractingUser user)
        {
            if (user == null || !_activeViewers.TryGetValue(user, out var viewer))
            {
                return;
            }

            _activeViewers.Remove(user);
            if (viewer.EditMode && !_activeViewers.ContainsValue(viewer))
            {
                viewer.EditMode = false;
            }
        }

        /// <summary>
        /// Forgets the viewer for every user, without touching it (it is being removed).
        /// </summary>
        public void SetViewerInactive(MetaViewer viewer)
        {
            foreach (var user in _activeViewers.Where(pair => ReferenceEquals(pair.Value, viewer)).Select(pair => pair.Key).ToList())
            {
                _activeViewers.Remove(user);
            }
        }
    }
}
