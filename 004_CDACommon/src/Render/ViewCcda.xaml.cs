/*
 * Shows a rendered document in a WebBrowser inside a user control. On load it displays a static
 * loading page and renders on a background thread. It then marshals back through the Dispatcher to
 * show the HTML and reveal the status bar, whose Close button closes the containing window.
 */
#region

using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

#endregion

namespace CDACommon.Render
{
	/// <summary>
	///   Interaction logic for ViewCcda.xaml
	/// </summary>
	public partial class ViewCcda : UserControl
	{
		private string XmlContents;
		private IRenderDocument<string> Renderer;
		private IEnumerable<string> Sections = new List<string>();

		public ViewCcda(string xml, IRenderDocument<string> renderer, IEnumerable<string> sections = null)
		{
			InitializeComponent();
			XmlContents = xml;
			Renderer = renderer;
			// A null sections argument keeps the empty list, which renders the whole document.
			Sections = sections ?? Sections;
			statusBar.Visibility = Visibility.Hidden;
		}

		private const string LoadingMessage = @"<!DOCTYPE html>
<html>
  <head>
    <style>
      html {
        position: absolute;
        left: 0;
        top: 0;
        right: 0;
        bottom: 0;
        min-width: 100vh;
        min-height: 100vh;
        overflow: hidden;
      }
      body {
        display: table;
        background-color: #eeeff1;
        width: 100%;
        height: 100%;
        overflow: hidden;
      }
      .centered {
        display: table-cell;
        vertical-align: middle;
        text-align: center;
      }
      .centered h1, .centered h3 {
        display: inline-block;
        color: #35699e;
      }
    </style>
  </head>
  <body>
    <div class='centered'>
      <h1>Loading</h1>
      <p/>
      <h3>Please Wait...</h3>
    </div>
  </body>
</html>";

		private void ViewCcda_Load(object sender, RoutedEventArgs e)
		{
			Webctl.NavigateToString(LoadingMessage);
			
			// Rendering runs off the UI thread so the loading page keeps showing; the background
			// flag lets the process exit without waiting for it.
			var thread = new Thread
			(
				() =>
				{
					string rendered;
					try
					{
						rendered = Renderer.Render(XmlContents, Sections);
					}
					catch (Exception ex)
					{
						rendered = "<!DOCTYPE html><html><body><p>" + WebUtility.HtmlEncode(ex.Message) + "</p></body></html>";
					}
					rendered = rendered.Replace("�", "&nbsp;");
					// The WebBrowser and status bar belong to the UI thread, so both are updated
					// inside Dispatcher.Invoke.
					Dispatcher.Invoke(() =>
					{
						Webctl.NavigateToString(rendered);
						statusBar.Visibility = Visibility.Visible;
					});
				}
			);
			thread.IsBackground = true;
			thread.Start();
		}

		private void BtnClose_Click(object sender, RoutedEventArgs e)
		{
			Window.GetWindow(this)?.Close();
		}
	}
}
