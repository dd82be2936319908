/*
 * Extends pan behaviour so that a pan's release is handled only while a drag is in progress. A
 * press sets the dragging flag and records its sender. Each move records its context. A release or
 * a lost capture clears the flag. Cancelling during a drag replays a release with the stored
 * sender and context.
 */
using System.Windows;
using Visiblox.Charts;

namespace Seldanor.View.GUI.Views.Chart
{
    class FixedPanBehaviour : PanBehaviour
    {

        private IBehaviourEventSource mySender = null;
        private PointerEventContext myContext = null;
        private bool dragging = false;

        public override void PointerPressed(IBehaviourEventSource sender, PointerEventContext context)
        {
            base.PointerPressed(sender, context);

            mySender = sender;
            dragging = true;

        }

        public override void PointerMoved(IBehaviourEventSource sender, PointerEventContext context)
        {
            base.PointerMoved(sender, context);

            myContext = context;
        }

        public override void PointerReleased(IBehaviourEventSource sender, PointerEventContext context)
        {
            // Releases without a matching press are ignored.
            if (dragging)
            {
                base.PointerReleased(sender, context);
            }
            dragging = false;
        }

        public override void PointerCaptureLost(IBehaviourEventSource sender)
        {
            base.PointerCaptureLost(sender);
            dragging = false;
        }

        public override void CancelOperation()
        {
            base.CancelOperation();
            // The replay uses the last move's context, which is null if the pointer never moved.
            // PointerReleased clears the flag.
            if (dragging) PointerReleased(mySender, myContext);
        }
    }
}
