/*
 * Draws a user badge that shows the first character of a host name on a background picked from
 * eight fixed colors by the name's hash. Setting HostName runs OnCurrentHostChanged, which fills
 * txtInitials and sets BackgroundColor. The same name gets the same color within a process, but
 * String.GetHashCode is not guaranteed stable across runtimes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Paper.View
{
  /// <summary>
  /// Interaction logic for UserIcon.xaml
  /// </summary>
  public partial class UserIcon : UserControl
  {
    public UserIcon()
    {
      // Filled before InitializeComponent so the list already exists if the XAML sets HostName
      // during loading.
      _colors = new List<string>()
      {
        "#FF208BA4","#FF2899AF","#FFADBC15","#FFFDC800","#FFF08400","#FFCC1719","#FFF4A8A7","#FF20385D"
      };
      InitializeComponent();
    }

    public static readonly DependencyProperty BackgroundColorProperty =
      DependencyProperty.Register("BackgroundColor", typeof(Brush), typeof(UserIcon), new FrameworkPropertyMetadata(OnCurrentColorChanged));
    public Brush BackgroundColor
    {
      get { return (Brush)GetValue(BackgroundColorProperty); }
      set { SetValue(BackgroundColorProperty, value); }
    }

    public static readonly DependencyProperty HostNameProperty =
      DependencyProperty.Register("HostName", typeof(string), typeof(UserIcon), new FrameworkPropertyMetadata(OnCurrentHostChanged));
    public string HostName
    {
      get { return (string)GetValue(HostNameProperty); }
      set { SetValue(HostNameProperty, value); }
    }

    private List<string> _colors;

    /// <summary>
    /// Writes the value back to the same property; WPF raises no change callback when the new value
    /// equals the current one, so this does not recurse.
    /// </summary>
    private static void OnCurrentColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((UserIcon)d).BackgroundColor = (Brush)e.NewValue;
    }

    private static void OnCurrentHostChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      UserIcon o = (UserIcon)d;

      if (o != null && e.NewValue != null)
      {
        string userName = (string)e.NewValue;

        // A null or empty name leaves the initial and the color unchanged.
        if (userName.Length > 0)
        {
          o.HostName = userName;
          o.txtInitials.Text = userName[0].ToString();

          int myHash = userName.GetHashCode();

          BrushConverter bc = new BrushConverter();
          // The remainder of a negative hash is negative, so Abs maps it into 0..7. Example: -13 %
          // 8 = -5, giving index 5. int.MinValue % 8 is 0, so Abs never overflows here.
          o.BackgroundColor = (System.Windows.Media.Brush)bc.ConvertFromString(o._colors[System.Math.Abs(myHash % o._colors.Count)]);
        }
      }
    }
  }
}
