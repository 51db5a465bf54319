/*
 * A lazily created single instance that gives each interacting user a brush. Colours are taken in
 * turn from a shuffled list of colour resources whose keys start with "GalroTix". Add assigns a
 * brush the first time a user's device is seen, and Get looks it up afterwards. Get falls back to
 * "HighlightBrush" when passed a null device or user. Nothing is ever removed from the
 * user-to-brush map, so a user keeps the same brush.
 */
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Qualadex.Utilities
{
    public class InputDeviceColorScheme
    {   
        private static InputDeviceColorScheme _instance;
        public static InputDeviceColorScheme Instance
        {
            // Created on first access to Instance, and reused after that.
            get { return _instance ?? (_instance = new InputDeviceColorScheme()); }
        }

        //GalroTix Colors only
        private readonly List<Color> _colors;
        /// <summary>
        /// Counts the brushes handed out so far; the modulo in Add wraps it, so with 5 colours the
        /// 7th user gets colour 6 % 5 = 1.
        /// </summary>
        private int _colorsIndex;
        private readonly Dictionary<InteractingUser, Brush> _userBrushes = new Dictionary<InteractingUser, Brush>();

        private InputDeviceColorScheme()
        {
            //Load all the colors starting with "GalroTix" found in the global colorscheme XAML and shuffle them
            _colors = new List<Color>();

            var resDictColors = ResourceDictionaryHelper.FindResourceDictionaryByName("Colors.xaml");
            if (resDictColors == null)
            {
                // Without Colors.xaml the palette is LightGray alone, so every user gets that
                // colour.
                _colors.Add(Colors.LightGray);
                return;
            }

            var keys = resDictColors.Keys.Cast<object>().Select(res => res.ToString()).ToList();
            // The keys are shuffled before filtering, so the order of user colours can differ from
            // one run to the next.
            keys.Shuffle();
            foreach (var colorSlot in keys)
            {
                if (colorSlot.StartsWith("GalroTix"))
                {
                    // The "as Color?" cast gives null for a resource that is not a Color, and such
                    // resources are skipped.
                    var rscrColor = Application.Current.FindResource(colorSlot) as Color?;
                    if (rscrColor != null)
                    {
                        _colors.Add(rscrColor.Value);
                    }
                }
            }
        }

        /// <summary>
        /// A user who is already known gets the existing brush back, without using up a colour.
        /// </summary>
        public Brush Add(WPFTouchPointDevice device)
        {
            //device already known -  return
            if (!_userBrushes.ContainsKey(device.User))
            {
                //Create
                var brush = new SolidColorBrush(_colors[_colorsIndex % _colors.Count]);
                _colorsIndex++;
                _userBrushes.Add(device.User, brush);
                return brush;
            }

            return _userBrushes[device.User];
        }

        public Brush Get(WPFTouchPointDevice device)
        {
            if (device != null)
            {
                return Get(device.User);
            }

            return Application.Current.FindResource("HighlightBrush") as Brush;
            
        }

        public Brush Get(InteractingUser user)
        {
            if (user != null)
            {
                // A user never passed to Add gets null here, not the highlight brush.
                return _userBrushes.ContainsKey(user) ? _userBrushes[user] : null;

            }
            
            return Application.Current.FindResource("HighlightBrush") as Brush;
        }
    }
}
