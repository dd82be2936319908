using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Seldanor.View.GUI.Utilities;

namespace Seldanor.View.GUI.Views.Common
{
	/// <summary>
	/// Interaction logic for LinkLabel.xaml
	/// </summary>
	public partial class LinkLabel : ICommandSource
	{
		/// <summary>
		/// Define the LinkClicked routed event.
		/// </summary>
		public static readonly RoutedEvent LinkClickedEvent = EventManager.RegisterRoutedEvent(
			"LinkClicked",
			RoutingStrategy.Bubble,
			typeof(RoutedEventHandler),
			typeof(LinkLabel));

		/// <summary>
		/// Command to execute when hyperlink is clicked.
		/// </summary>
		public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
			"Command",
			typeof(ICommand),
			typeof(LinkLabel),
			new UIPropertyMetadata(default(ICommand)));

		/// <summary>
		/// Command parameter to execute on Command Property.
		/// </summary>
		public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(
			"CommandParameter",
			typeof(object),
			typeof(LinkLabel),
			new UIPropertyMetadata(default(object)));

		/// <summary>
		/// Command will be invoked on this input element.
		/// </summary>
		public static readonly DependencyProperty CommandTargetProperty = DependencyProperty.Register(
			"CommandTarget",
			typeof(IInputElement),
			typeof(LinkLabel),
			new UIPropertyMetadata(default(IInputElement)));

		/// <summary>
		/// Define LinkText property.
		/// </summary>
		public static readonly DependencyProperty LinkTextProperty = DependencyProperty.Register(
			"Text",
			typeof(string),
			typeof(LinkLabel),
			new FrameworkPropertyMetadata(LinkTextChangedCallback));

		/// <summary>
		/// Constructor.
		/// </summary>
		public LinkLabel()
		{
			InitializeComponent();
			this.hyperLink.Click += HyperLinkClick;
		}

		#region --- Custom Properties and Events  ---
		
		/// <summary>
		/// Define LinkClicked routed event.
		/// </summary>
		public event RoutedEventHandler LinkClicked
		{
			// Handlers attach through the routed event system, so a parent element can also handle
			// LinkClicked as it bubbles.
			add { AddHandler(LinkClickedEvent, value); }
			remove { RemoveHandler(LinkClickedEvent, value); }
		}

		/// <summary>
		/// Define LinkText property getter and setter.
		/// </summary>
		public string Text
		{
			get { return (string)GetValue(LinkTextProperty); }
			set { SetValue(LinkTextProperty, value); }
		}
		
		/// <summary>
		/// Define Command property getter and setter.
		/// </summary>
		public ICommand Command
		{
			get { return (ICommand)GetValue(CommandProperty); }
			set { SetValue(CommandProperty, value); }
		}

		/// <summary>
		/// Define CommandParameter property getter and setter.
		/// </summary>
		public object CommandParameter
		{
			get { return GetValue(CommandParameterProperty); }
			set { SetValue(CommandParameterProperty, value); }
		}

		/// <summary>
		/// Define CommandTarget property getter and setter.
		/// </summary>
		public IInputElement CommandTarget
		{
			get { return (IInputElement)GetValue(CommandTargetProperty); }
			set { SetValue(CommandTargetProperty, value); }
		}

		/// <summary>
		/// LinkText dependecy property changed callback
		/// </summary>
		private static void LinkTextChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var linkLabel = (LinkLabel)d;

			// A null value shows as empty text, so the run never holds a null.
			linkLabel.textRun.Text = e.NewValue as string ?? string.Empty;
		}
		
		#endregion

		/// <summary>
		/// Handles HyperlinkClick event for hyperlink by raising LinkClicked event
		/// and executing corresponding command.
		/// </summary>
		private void HyperLinkClick(object sender, RoutedEventArgs e)
		{
			// The event is raised before the command runs, so bubbling handlers see the click
			// before the command does.
			RaiseEvent(new RoutedEventArgs(LinkClickedEvent, this));
			ExecuteCommand();
		}

		/// <summary>
		/// Executes Command when hyperlink Click event occurs.
		/// </summary>
		private void ExecuteCommand()
		{
			// Only a RelayCommand is run; any other ICommand set here is ignored, and nothing runs
			// when CanExecute returns false.
			var parameter = CommandParameter;
			var command = Command;
			// CommandTarget is not passed on; the command gets only CommandParameter.
			var relayCommand = command as RelayCommand;

			if ((relayCommand != null) && relayCommand.CanExecute(parameter))
				relayCommand.Execute(parameter);
		}

	}
}
