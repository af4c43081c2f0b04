using System;
using System.Windows.Forms;

namespace BIMReview
{
	internal static class Program
	{
		/// <summary>
		/// "-enquire" opens the quick enquire window and "-colour" the colour by attribute window;
		/// the plug-ins pass one of them.
		/// </summary>
		[STAThread]
		private static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			string mode = args.Length > 0 ? args[0] : string.Empty;
			if (mode == "-enquire")
			{
				Application.Run(new BrivoRixQuickEnquireForm());
			}
			else if (mode == "-colour")
			{
				Application.Run(new BrivoRixColourByAttributeForm());
			}
		}
	}
}
