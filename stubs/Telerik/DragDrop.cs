// Stand-in for the commercial drag-drop manager: handlers are attached as routed events; nothing starts a drag.
using System;
using System.Windows;

namespace Telerik.Windows.DragDrop
{
	public static class DragDropManager
	{
		public static readonly RoutedEvent DragInitializeEvent = EventManager.RegisterRoutedEvent("DragInitialize", RoutingStrategy.Bubble, typeof(EventHandler<DragInitializeEventArgs>), typeof(DragDropManager));

		/// <summary>
		/// AllowDrag starts nothing in this stub, so DragInitialize and DragDropCompleted are never
		/// raised; Telerik's manager starts a drag from such an element and raises both.
		/// </summary>
		public static readonly DependencyProperty AllowDragProperty = DependencyProperty.RegisterAttached("AllowDrag", typeof(bool), typeof(DragDropManager), new PropertyMetadata(false));

		public static bool GetAllowDrag(DependencyObject element) => (bool)element.GetValue(AllowDragProperty);

		public static void SetAllowDrag(DependencyObject element, bool value) => element.SetValue(AllowDragProperty, value);

		public static readonly RoutedEvent DragDropCompletedEvent = EventManager.RegisterRoutedEvent("DragDropCompleted", RoutingStrategy.Bubble, typeof(EventHandler<DragDropCompletedEventArgs>), typeof(DragDropManager));

		public static void AddDragInitializeHandler(UIElement element, EventHandler<DragInitializeEventArgs> handler) => element.AddHandler(DragInitializeEvent, handler);

		public static void AddDragDropCompletedHandler(UIElement element, EventHandler<DragDropCompletedEventArgs> handler) => element.AddHandler(DragDropCompletedEvent, handler);
	}

	public class DragInitializeEventArgs : RoutedEventArgs
	{
		public DragDropEffects AllowedEffects { get; set; }

		public object Data { get; set; }

		public object DragVisual { get; set; }

		public Point RelativeStartPoint { get; set; }
	}

	public class DragDropCompletedEventArgs : RoutedEventArgs
	{
	}
}
