using InputFramework.MultiUserControls.Ink;

namespace InputFramework.MultiUserControls.Input.PageManagerManipulation
{
    /// <summary>
    /// The finger navigation Pinboard uses: two-finger pan and pinch (one finger with
    /// single-touch navigation), as MultiTouchBehavior.
    /// </summary>
    public class MultiTouchManiplutionStrategyTwo : MultiTouchBehavior
    {
        public MultiTouchManiplutionStrategyTwo(IPageManager pageManager, InkInputManager inkInputManager)
            : base(pageManager, inkInputManager)
        {
        }
    }
}
