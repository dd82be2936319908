/*
 * Attaches a context menu to the chart's behaviour canvas and opens it at the canvas when the
 * pointer is released. The Menu setter and Init both assign the menu to the canvas, so the menu
 * reaches the canvas whether it is set before or after the canvas exists.
 */
using System.Windows;
using System.Windows.Controls;
using Visiblox.Charts;

namespace Seldanor.View.GUI.Views.Chart
{
	public class ContextMenuBehaviour : BehaviourBase
	{
		private ContextMenu menu;

		public ContextMenu Menu
		{
			get
			{
				return menu;
			}
			set
			{
				// Close the menu being replaced so it is not left open.
				if (menu != null)
				{
					menu.IsOpen = false;
				}
				menu = value;
				if (BehaviourCanvas != null)
				{
					BehaviourCanvas.ContextMenu = menu;
				}
			}
		}

		public ContextMenuBehaviour() : base("ContextMenu") { }

		public override void PointerReleased(IBehaviourEventSource sender, PointerEventContext context)
		{
			if (Menu == null) return;
			// Place the menu relative to the canvas, then release the capture so later pointer
			// input is not held by the canvas.
			Menu.PlacementTarget = BehaviourCanvas as UIElement;
			Menu.IsOpen = true;
			sender.BehaviourCanvas.ReleaseMouseCapture();
		}

		protected override void Init()
		{
			BehaviourCanvas.ContextMenu = Menu;
		}

		public override void DeInit()
		{
			if (Menu != null) Menu.IsOpen = false;
		}
	}
}
