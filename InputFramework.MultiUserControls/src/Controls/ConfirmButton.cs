using System.Windows;

namespace InputFramework.MultiUserControls.Controls
{
    /// <summary>
    /// A button for an action that cannot be undone (e.g. clearing all reactions): the first click only arms it
    /// (its content changes to ConfirmContent), the second click raises Click and runs its command. Losing the
    /// mouse or focus disarms it.
    /// </summary>
    public class ConfirmButton : Button
    {
        public static readonly DependencyProperty ConfirmContentProperty =
            DependencyProperty.Register("ConfirmContent", typeof(object), typeof(ConfirmButton), new PropertyMetadata("?"));

        private object _normalContent;
        private bool _isArmed;

        public ConfirmButton()
        {
            this.MouseLeave += (_, __) => this.Disarm();
            this.LostKeyboardFocus += (_, __) => this.Disarm();
        }

        public object ConfirmContent
        {
            get { return this.GetValue(ConfirmContentProperty); }
            set { this.SetValue(ConfirmContentProperty, value); }
        }

        protected override void OnClick()
        {
            if (!this._isArmed)
            {
                this._isArmed = true;
                this._normalContent = this.Content;
                this.Content = this.ConfirmContent;
                return;
            }
            this.Disarm();
            base.OnClick();
        }

        private void Disarm()
        {
            if (this._isArmed)
            {
                this._isArmed = false;
                this.Content = this._normalContent;
            }
        }
    }
}
