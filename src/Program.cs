/*
 * Runs frmMain as the application's window until it closes.
 */
using System;
using System.Windows.Forms;

namespace Earthbound_PSI_Animation_Editor
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.Run(new frmMain());
		}
	}
}
