/*
 * Drives frmMain without a user: private fields and handlers are reached by reflection, and modal
 * boxes are answered by a timer. One test loads an image, edits it, applies, saves and reloads it
 * with a fresh EBRom. The others check how failed loads and a failed save on close are reported,
 * and what state they leave.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Earthbound_PSI_Animation_Editor.Tests
{
	public class frmMainTests
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so each test gets its own form.
		/// </summary>
		frmMain form = new frmMain();

		T Get<T>(string name)
		{
			return (T)typeof(frmMain).GetField(name,BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
		}

		object Call(string name, params object[] args)
		{
			return typeof(frmMain).GetMethod(name,BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form,args);
		}

		/// <summary>
		/// Runs call, answering each message box it shows with the next answer; returns their captions.
		/// </summary>
		List<string> Answer(Action call, params DialogResult[] answers)
		{
			List<string> captions = new List<string>();
			// A Windows Forms timer ticks on the UI thread, so it fires inside a modal box's own
			// message loop while call is still blocked.
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += delegate
			{
				foreach(Form open in Application.OpenForms)
				{
					// Skipping forms that already have a result answers each box once while it is
					// closing.
					if(open != form && open.Visible && open.DialogResult == DialogResult.None)
					{
						captions.Add(open.Text);
						open.DialogResult = answers[captions.Count-1];
						return;
					}
				}
			};
			timer.Start();
			try
			{
				call();
			}
			finally
			{
				// Disposing in finally stops the timer even when call throws.
				timer.Dispose();
			}
			return captions;
		}

		[Fact]
		public void OpenEditApplyAndSave()
		{
			string path = TestRom.Write(TestRom.Build());
			form.Show();
			Application.DoEvents();
			Assert.Equal("PSI Animation Editor 1.0",form.Text);
			Assert.False(Get<Button>("btnApply").Enabled);
			Call("LoadStuff",path);
			Application.DoEvents();
			ComboBox cboAnimation = Get<ComboBox>("cboAnimation"), cboFrame = Get<ComboBox>("cboFrame");
			// 34 matches EBRom.AnimNames, each listed as a two-digit number and the name.
			Assert.Equal(34,cboAnimation.Items.Count);
			Assert.Equal("00: PSI Rockin α",cboAnimation.Items[0]);
			Assert.Equal("3",Get<TextBox>("txtFrameDur").Text);
			Assert.True(Get<Button>("btnApply").Enabled);
			cboAnimation.SelectedIndex = 1;
			// Animation 1 has one frame and animation 0 has two, so the frame list follows the
			// selected animation.
			Assert.Single(cboFrame.Items);
			cboAnimation.SelectedIndex = 0;
			Assert.Equal(2,cboFrame.Items.Count);

			// < and > stop at the first and last frame; Animate ends on the last.
			Call("btnFrameLeft_Click",null,null);
			Assert.Equal(0,Get<int>("CurrFrame"));
			Call("btnAnimate_Click",null,null);
			Assert.Equal(1,cboFrame.SelectedIndex);
			cboFrame.SelectedIndex = 0;
			Call("btnFrameRight_Click",null,null);
			Call("btnFrameRight_Click",null,null);
			Assert.Equal(1,Get<int>("CurrFrame"));

			// Tile 1 picked in the tileset, placed at row 1, column 2; Shift+click picks up tile FF.
			Call("picTileset_Click",null,new MouseEventArgs(MouseButtons.Left,1,10,1,0));
			Call("picMain_MouseUp",null,new MouseEventArgs(MouseButtons.Left,1,17,9,0));
			Application.DoEvents();
			Assert.Equal(1,Get<PSIAnim>("CurrAnim").GetTile(1,1,2));
			// Holding Shift makes the next click pick up the tile under it, which is FF at row 0,
			// column 0 of frame 1.
			Call("frmMain_KeyDown",null,new KeyEventArgs(Keys.ShiftKey | Keys.Shift));
			Call("picMain_MouseUp",null,new MouseEventArgs(MouseButtons.Left,1,0,0,0));
			Call("frmMain_KeyUp",null,new KeyEventArgs(Keys.ShiftKey));
			Assert.Equal(0xFF,Get<int>("CurrTile"));
			Assert.Equal(0xFE,Get<PSIAnim>("CurrAnim").GetTile(1,0,4));

			Get<TextBox>("txtFrameDur").Text = "7";
			// The 7 typed here is what the reload below finds as FrameDur.
			Assert.Equal(0,Call("ApplyStuff"));
			Get<OpenFileDialog>("dlg").FileName = path;
			Call("SaveStuff");
			EBRom fresh = new EBRom();
			PSIAnim[] anims = new PSIAnim[PSIAnim.AnimCount];
			Tileset[] tilesets = new Tileset[PSIAnim.AnimCount];
			fresh.OpenROM(path);
			Assert.Equal(0,fresh.LoadAnims(anims,ref tilesets));
			Assert.Equal(7,anims[0].FrameDur);
			Assert.Equal(1,anims[0].GetTile(1,1,2));
			form.Dispose();
		}

		[Fact]
		public void FailedOpensAreReportedAndSaveKeepsToTheLoadedFile()
		{
			string path = TestRom.Write(TestRom.Build()), small = TestRom.Write(new byte[100]);
			Call("LoadStuff",path);
			// The 100-byte file fails OpenROM's size check, and one box with an empty caption is
			// expected.
			Assert.Equal(new[] { "" },Answer(() => Call("LoadStuff",small),DialogResult.OK));
			Get<OpenFileDialog>("dlg").FileName = small;
			Assert.Equal(0,Call("SaveStuff"));
			// The file named in the dialog keeps its 100 bytes, so the save did not write there.
			Assert.Equal(100,new FileInfo(small).Length);

			// An arrangement failure shows its message instead of throwing; the mixed data can't be saved.
			byte[] rom = TestRom.Build();
			new byte[] { 0xFC, 0x00, 0xFF }.CopyTo(rom,0x100500);
			// Command 7 in the long form breaks animation 3's arrangement after the earlier
			// animations have loaded.
			TestRom.Pointer(rom,PSIAnim.ArrStart+3*4,0x100500);
			Assert.Equal(new[] { "Decompression error" },Answer(() => Call("LoadStuff",TestRom.Write(rom)),DialogResult.OK));
			Assert.False(Get<ToolStripMenuItem>("mnuSave").Enabled);
			form.Dispose();
		}

		[Fact]
		public void CloseStopsWhenTheSaveFails()
		{
			byte[] rom = TestRom.Build();
			rom[0x4001FF] = 1;
			// The set last byte leaves no free space, so the save fails on animation 0's grown
			// tileset.
			Call("LoadStuff",TestRom.Write(rom));
			object result = null;
			Assert.Equal(new[] { "Save?", "Compression error" },Answer(() => result = Call("CloseROM"),DialogResult.Yes,DialogResult.OK));
			Assert.Equal(-1,result);
			Assert.True(Get<bool>("ROMLoaded"));
			form.Dispose();
		}
	}
}
