/*
 * Helpers for the schedule editor: an error box that shows the exception's type, message, source
 * and stack trace, and loaders for the XML documents and images embedded in the assembly.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;

namespace Pegasus.ScheduleEditor {
	static class CUtilities {
		internal static void ShowError(string message, Exception exc) {
			MessageBox.Show(message + "\n\n" + FormatException(exc), "Task Schedule Editor", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		internal static string FormatException(Exception exc) {
			// {0} is the line break, so each field sits on its own line and the stack trace
			// follows a blank line and an underline.
			return string.Format("Exception:\t{1}{0}Message:\t{2}{0}Source:\t\t{3}{0}{0}StackTrace{0}--------------{0}{4}{0}",
				Environment.NewLine, exc.GetType(), exc.Message, exc.Source, exc.StackTrace);
		}

		/// <summary>
		/// The embedded XML resource of that name, e.g. "Pegasus.ScheduleEditor.Misc.TaskParams".
		/// </summary>
		internal static XmlDocument GetXmlResource(string name) {
			XmlDocument doc = new XmlDocument();
			// ".xml" is appended here, so callers pass the resource name without it.
			using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name + ".xml")) {
				doc.Load(stream);
			}
			return doc;
		}

		internal static Icon ApplicationIcon() {
			return new Icon(Image("Scheduler.ico"));
		}

		/// <summary>
		/// The embedded image of that name, its bottom-left pixel's colour made transparent.
		/// </summary>
		internal static Image GetTransparentImage(string name) {
			Bitmap image = new Bitmap(Image(name));
			image.MakeTransparent(image.GetPixel(0, image.Height - 1));
			return image;
		}

		private static Stream Image(string name) {
			// Images live under the "Pegasus.ScheduleEditor.Images." prefix, so callers pass only
			// the file name, such as "Scheduler.ico".
			return Assembly.GetExecutingAssembly().GetManifestResourceStream("Pegasus.ScheduleEditor.Images." + name);
		}
	}
}
