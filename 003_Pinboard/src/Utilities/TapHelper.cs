/*
 * Decides whether a press counts as a tap: any Move farther than 5 units from the Down point rules
 * it out until the next Down, and IsTapOnUp checks the release point the same way. A release at
 * (3,4) after a press at (0,0) is exactly 5 away and still counts as a tap.
 */
using System.Windows;

namespace Pinboard.Utilities
{
    public class TapHelper
    {
        public TapHelper()
        {
        }


        private double TAB_BARRIER = 5; 

        private Point _startPoint;
        private bool _tabPossible;

        public void Down(Point currentPosition)
        {
            _tabPossible = true;
            _startPoint = currentPosition;
        }

        public void Move(Point currentPosition)
        {
            double barrier = (_startPoint - currentPosition).Length;
            if (barrier > TAB_BARRIER)
            {
                _tabPossible = false;
            }
        }


        public bool IsTapOnUp(Point currentPosition)
        {
            Move(currentPosition);
            return _tabPossible;
        }   
    }
}
