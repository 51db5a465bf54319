/*
 * Turns pointer positions into translate transforms for dragging an element. The element is held
 * back near its start until the drag passes a barrier, and after that it follows the pointer
 * freely. Down records the start and must come before Move. Move raises Snatched the first time
 * the barrier is crossed, and IsClick stays true while the pointer stays within CLICK_BARRIER of
 * the start.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Pinboard.Utilities
{
    /// <summary>
    /// Is used in items to move them around the canvas with the mouse. 
    /// </summary>
    public class SnatchHelper
    {
        public enum SnatchMode //stick/unstick
        {
            SNATCH, NO_SNATCH
        }

        public SnatchHelper(Thickness margin)
        {
            Mode = SnatchMode.SNATCH;
            _margin = margin;
        }

        //Stick/Unstick Mode
        public SnatchMode Mode { get; set; }

        public bool IsSnatched { get; set; }
        public bool IsClick { get; set; }
        Point _intialDownPositionOnParent; //absolute on paper, no errors from zooming
        Point _intialDownPositionOnElement; //relative to item, errors from zooming
        Thickness _margin;
        public Point InitialDownOnElement
        {
            get { return _intialDownPositionOnElement; }
        }

        public double SNATCH_BARRIER = 50;
        public double CLICK_BARRIER = 5;

        public delegate void SnatchedEvent(object sender, EventArgs e);
        public event SnatchedEvent Snatched;

        public TranslateTransform Down(Point downPositionOnParent, Point downPositionOnElement)
        {
            IsSnatched = false;

            IsClick = true;

            _intialDownPositionOnParent = downPositionOnParent;

            _intialDownPositionOnElement = downPositionOnElement;

            // Places the element's corner so the grabbed point stays under the pointer: with
            // parent (200,150), offset (30,20) and a left/top margin of 10/5, the corner goes to
            // (160,125).
            Point downPositionOnPage = new Point(downPositionOnParent.X - downPositionOnElement.X - _margin.Left, downPositionOnParent.Y - downPositionOnElement.Y - _margin.Top);

            return new TranslateTransform(downPositionOnPage.X, downPositionOnPage.Y);
        }

        public TranslateTransform Move(Point movePositionOnParent)
        {
            Vector dragVector = _intialDownPositionOnParent - movePositionOnParent;

            if (dragVector.Length > CLICK_BARRIER) IsClick = false;
            Point movePositionOnPage = new Point(movePositionOnParent.X - _intialDownPositionOnElement.X - _margin.Left, movePositionOnParent.Y - _intialDownPositionOnElement.Y - _margin.Top);

            // Before the snatch, or always in NO_SNATCH mode, the element lags behind, because the
            // penalty reduces to 0.8 times the drag length. A drag of 20 with a barrier of 50
            // gives (1 − 30/50)·40 = 16, pulled back toward the start, so the element moves only
            // 4.
            if ((!IsSnatched && dragVector.Length < SNATCH_BARRIER) || Mode == SnatchMode.NO_SNATCH)
            {
                double penaltyFactor = SNATCH_BARRIER * 0.8;
                double currentPenalty = (1 - (SNATCH_BARRIER - (dragVector.Length)) / SNATCH_BARRIER) * penaltyFactor;

                // A zero vector cannot be normalized, so a pointer exactly at the start gets no
                // offset.
                if (dragVector.X != 0 || dragVector.Y != 0)
                    dragVector.Normalize();

                movePositionOnPage.Offset(dragVector.X * currentPenalty, dragVector.Y * currentPenalty);
                return new TranslateTransform(movePositionOnPage.X, movePositionOnPage.Y);
            }

            // Stays snatched until the next Down resets it.
            if (!IsSnatched)
            {
                IsSnatched = true;
                RaiseSnatchedEvent();
            }

            return new TranslateTransform(movePositionOnPage.X, movePositionOnPage.Y);
        }

        private void RaiseSnatchedEvent()
        {
            if (Snatched != null)
                Snatched(this,new EventArgs());
        }
    }
}
