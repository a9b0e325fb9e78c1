/*
 * Runs the game and shows any exception that escapes it in an error box naming the failing method.
 */
using System;
using System.Windows.Forms;

namespace Frets
{
	static class Program
	{
		// Entry point for game
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			
			try
			{
				using (FretsGame game = new FretsGame())
					game.Run();
			} catch (Exception x) {
				MessageBox.Show(x.TargetSite + ": " + x.Message,
				                "Critical Application Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
	}
}
