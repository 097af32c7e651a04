/*
 * Shows a titled message in a window centered over its owner, with a severity label and a
 * DetailText property that notifies on change. The two constructors set up the same layout; the
 * second swaps the plain text box for a caller-supplied rich text box. For the Message level the
 * severity label is removed entirely. The window is its own data context.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace TelveLix.GeoViewer.UI
{
	public partial class MessageDialog
		: Window, INotifyPropertyChanged
	{
		public enum Level
		{
			Fatal,
			Error,
			Warning,
			Message,
		}

		private string m_detailText;
		/// <summary>
		/// The setter raises PropertyChanged on every assignment, even when the value is unchanged.
		/// </summary>
		public string DetailText
		{
			get { return m_detailText; }
			set
			{
				m_detailText = value;

				NotifyPropertyChanged("DetailText");
			}
		}

		public MessageDialog(Level level, Window parent,
			string title, string text)
		{
			InitializeComponent();

			Owner = parent;
			WindowStartupLocation = WindowStartupLocation.CenterOwner;

			this.Title = title;
			this.textBox.Text = text;

			if (level == Level.Message)
			{
				this.stackPanel.Children.Remove(this.levelBox);
			}
			else
			{
				this.levelBox.Text = LevelString(level);
			}

			DetailText = null;
			this.DataContext = this;
		}

		public MessageDialog(Level level, Window parent,
						   string title, RichTextBox richTextBox)
		{
			InitializeComponent();

			Owner = parent;
			WindowStartupLocation = WindowStartupLocation.CenterOwner;

			this.Title = title;

			// The supplied rich text box must not already belong to another panel, since a WPF
			// element can have only one parent.
			this.stackPanel.Children.Remove(this.textBox);
			this.stackPanel.Children.Add(richTextBox);

			if (level == Level.Message)
			{
				this.stackPanel.Children.Remove(this.levelBox);
			}
			else
			{
				this.levelBox.Text = LevelString(level);
			}

			DetailText = null;
			this.DataContext = this;
		}

		/// <summary>
		/// Message maps to the label "Note". Any value outside the enum yields an empty string.
		/// </summary>
		public static string LevelString(Level level)
		{
			switch (level)
			{
				case Level.Fatal: return "Fatal";
				case Level.Error: return "Error";
				case Level.Message: return "Note";
				case Level.Warning: return "Warning";
				default: return "";
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void NotifyPropertyChanged(String propertyName)
		{
			// Skips raising the event when no handler is subscribed, such as during construction.
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
