/*
 * Edits battle animation data held by an EBRom. The window loads a ROM file and shows each
 * animation's frames as a 32 by 32 grid of 8-pixel tiles, drawn from that animation's tileset. The
 * user can place tiles, change three timing bytes and the flash colour, then write everything
 * back. Anims and Tilesets hold one entry per animation, filled by ROM.LoadAnims; CurrAnim is a
 * working copy that edits change until ApplyStuff stores it back. ROMLoaded gates painting and
 * input, while ROMLoading silences the combo-box handlers whenever code refills or drives them.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;

namespace Earthbound_PSI_Animation_Editor
{
	public class frmMain : System.Windows.Forms.Form
	{
		#region Vars
		// Visual Studio junk
		private System.Windows.Forms.MenuStrip menuStrip1;
		private System.Windows.Forms.ToolStripMenuItem mnuFile;
		private System.Windows.Forms.PictureBox picMain;
		private System.Windows.Forms.OpenFileDialog dlg;
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.ToolStripMenuItem mnuOpen;
		private System.Windows.Forms.ToolStripMenuItem mnuApply;
		private System.Windows.Forms.ToolStripMenuItem mnuSave;
		private System.Windows.Forms.ToolStripMenuItem mnuClose;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
		private System.Windows.Forms.ToolStripMenuItem mnuExit;
		private System.Windows.Forms.PictureBox picTileset;
		private System.Windows.Forms.ComboBox cboAnimation;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox cboFrame;
		private System.Windows.Forms.PictureBox picTile;
		private System.Windows.Forms.Button btnAnimate;
		private System.Windows.Forms.Button btnFrameLeft;
		private System.Windows.Forms.Button btnFrameRight;
		private System.Windows.Forms.GroupBox grpProperties;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.PictureBox picEnemyColour;
		private System.Windows.Forms.ColorDialog dlgColour;
		private System.Windows.Forms.PictureBox picPalette;
		private System.Windows.Forms.TextBox txtFrameDur;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox txtEnemColDur;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.TextBox txtPalDur;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Button btnApply;

		// My vars
		private EBRom ROM = new EBRom();
		/// <summary>
		/// Working copy of the selected animation. Mouse edits and the colour dialog change only
		/// this object; Anims sees them once ApplyStuff runs, and picking another animation
		/// replaces it with a new PSIAnim built from the stored entry.
		/// </summary>
		private PSIAnim CurrAnim;
		/// <summary>
		/// One entry per animation, in the same order as the cboAnimation items; ROM.LoadAnims
		/// fills it and ROM.WriteAnims reads it.
		/// </summary>
		private PSIAnim[] Anims = new PSIAnim[PSIAnim.AnimCount];
		/// <summary>
		/// Tileset for the animation at the same index in Anims; it is passed by ref to
		/// ROM.LoadAnims.
		/// </summary>
		private Tileset[] Tilesets = new Tileset[PSIAnim.AnimCount];
		private bool ROMLoaded = false;
		/// <summary>
		/// While true, both SelectedIndexChanged handlers return at once, so lists being rebuilt or
		/// frames stepped by code don't trigger reloads or repaints.
		/// </summary>
		private bool ROMLoading = false;
		/// <summary>
		/// Set on every key press and release; picMain_MouseUp reads it to choose between picking a
		/// tile and placing one.
		/// </summary>
		private bool HoldingShift = false;
		private string ROMPath;
		private int CurrFrame = 0;
		private int CurrAnimIndex = 0;
		/// <summary>
		/// Index into the tileset grid of 8 rows of 32. The tileset click handler keeps it within 0
		/// to 255, and it is cast to byte when placed.
		/// </summary>
		private int CurrTile = 0;
		#endregion

		#region Init
		public frmMain()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// My junk
			this.FormClosing += new FormClosingEventHandler(frmMain_FormClosing);
			this.picMain.Paint += new PaintEventHandler(picMain_Paint);
			this.picTileset.Paint += new PaintEventHandler(picTileset_Paint);
			this.picTile.Paint += new PaintEventHandler(picTile_Paint);
			this.picEnemyColour.Paint += new PaintEventHandler(picEnemyColour_Paint);
			this.picPalette.Paint += new PaintEventHandler(picPalette_Paint);
			this.picTileset.MouseClick += new MouseEventHandler(picTileset_Click);
			this.picMain.MouseUp += new MouseEventHandler(picMain_MouseUp);
			// Top-level controls are hooked; KeyPreview brings the form the keys pressed while a
			// text box inside the properties group has focus, so the Shift state stays current.
			this.KeyPreview = true;
			for(int c=0;c<this.Controls.Count;c++)
			{
				this.Controls[c].KeyDown += new KeyEventHandler(frmMain_KeyDown);
				this.Controls[c].KeyUp += new KeyEventHandler(frmMain_KeyUp);
			}
			this.KeyDown += new KeyEventHandler(frmMain_KeyDown);
			this.KeyUp += new KeyEventHandler(frmMain_KeyUp);
			// Gives every slot an object before the first ROM.LoadAnims call.
			for(int c=0;c<PSIAnim.AnimCount;c++)
				Anims[c] = new PSIAnim();
			for(int c=0;c<PSIAnim.AnimCount;c++)
				Tilesets[c] = new Tileset();
			// The combo boxes and text boxes are not in EnableControls' list, so they stay enabled
			// while no ROM is open.
			EnableControls(false);
		}

		private void frmMain_KeyDown(System.Object sender, KeyEventArgs e)
		{
			HoldingShift = e.Shift;
		}

		private void frmMain_KeyUp(System.Object sender, KeyEventArgs e)
		{
			HoldingShift = e.Shift;
		}

		#region Boilerplate
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
			this.menuStrip1 = new System.Windows.Forms.MenuStrip();
			this.mnuFile = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuOpen = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuApply = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuSave = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuClose = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
			this.mnuExit = new System.Windows.Forms.ToolStripMenuItem();
			this.picMain = new System.Windows.Forms.PictureBox();
			this.dlg = new System.Windows.Forms.OpenFileDialog();
			this.picTileset = new System.Windows.Forms.PictureBox();
			this.cboAnimation = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.cboFrame = new System.Windows.Forms.ComboBox();
			this.picTile = new System.Windows.Forms.PictureBox();
			this.btnAnimate = new System.Windows.Forms.Button();
			this.btnFrameLeft = new System.Windows.Forms.Button();
			this.btnFrameRight = new System.Windows.Forms.Button();
			this.grpProperties = new System.Windows.Forms.GroupBox();
			this.label9 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.txtEnemColDur = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.txtPalDur = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.txtFrameDur = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.picEnemyColour = new System.Windows.Forms.PictureBox();
			this.label3 = new System.Windows.Forms.Label();
			this.dlgColour = new System.Windows.Forms.ColorDialog();
			this.picPalette = new System.Windows.Forms.PictureBox();
			this.btnApply = new System.Windows.Forms.Button();
			this.menuStrip1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.picMain)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.picTileset)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.picTile)).BeginInit();
			this.grpProperties.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.picEnemyColour)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.picPalette)).BeginInit();
			this.SuspendLayout();
			// 
			// menuStrip1
			// 
			this.menuStrip1.BackColor = System.Drawing.SystemColors.ButtonFace;
			this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuFile});
			this.menuStrip1.Location = new System.Drawing.Point(0, 0);
			this.menuStrip1.Name = "menuStrip1";
			this.menuStrip1.Size = new System.Drawing.Size(594, 24);
			this.menuStrip1.TabIndex = 0;
			this.menuStrip1.Text = "menuStrip1";
			// 
			// mnuFile
			// 
			this.mnuFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuOpen,
            this.mnuApply,
            this.mnuSave,
            this.mnuClose,
            this.toolStripMenuItem1,
            this.mnuExit});
			this.mnuFile.Name = "mnuFile";
			this.mnuFile.Size = new System.Drawing.Size(35, 20);
			this.mnuFile.Text = "File";
			// 
			// mnuOpen
			// 
			this.mnuOpen.Name = "mnuOpen";
			this.mnuOpen.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.O | System.Windows.Forms.Keys.Control)));
			this.mnuOpen.Size = new System.Drawing.Size(174, 22);
			this.mnuOpen.Text = "Open ROM...";
			this.mnuOpen.Click += new System.EventHandler(this.mnuOpen_Click);
			// 
			// mnuApply
			// 
			this.mnuApply.Name = "mnuApply";
			this.mnuApply.Size = new System.Drawing.Size(174, 22);
			this.mnuApply.Text = "Apply Changes";
			this.mnuApply.Click += new System.EventHandler(this.mnuApply_Click);
			// 
			// mnuSave
			// 
			this.mnuSave.Name = "mnuSave";
			this.mnuSave.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.S | System.Windows.Forms.Keys.Control)));
			this.mnuSave.Size = new System.Drawing.Size(174, 22);
			this.mnuSave.Text = "Save ROM";
			this.mnuSave.Click += new System.EventHandler(this.mnuSave_Click);
			// 
			// mnuClose
			// 
			this.mnuClose.Name = "mnuClose";
			this.mnuClose.Size = new System.Drawing.Size(174, 22);
			this.mnuClose.Text = "Close ROM";
			this.mnuClose.Click += new System.EventHandler(this.mnuClose_Click);
			// 
			// toolStripMenuItem1
			// 
			this.toolStripMenuItem1.Name = "toolStripMenuItem1";
			this.toolStripMenuItem1.Size = new System.Drawing.Size(171, 6);
			// 
			// mnuExit
			// 
			this.mnuExit.Name = "mnuExit";
			this.mnuExit.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.E | System.Windows.Forms.Keys.Control)));
			this.mnuExit.Size = new System.Drawing.Size(174, 22);
			this.mnuExit.Text = "Exit";
			this.mnuExit.Click += new System.EventHandler(this.mnuExit_Click);
			// 
			// picMain
			// 
			this.picMain.Location = new System.Drawing.Point(12, 27);
			this.picMain.Name = "picMain";
			this.picMain.Size = new System.Drawing.Size(256, 256);
			this.picMain.TabIndex = 1;
			this.picMain.TabStop = false;
			// 
			// dlg
			// 
			this.dlg.Filter = "SMC Files|*.smc";
			// 
			// picTileset
			// 
			this.picTileset.Location = new System.Drawing.Point(12, 289);
			this.picTileset.Name = "picTileset";
			this.picTileset.Size = new System.Drawing.Size(289, 73);
			this.picTileset.TabIndex = 2;
			this.picTileset.TabStop = false;
			// 
			// cboAnimation
			// 
			this.cboAnimation.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboAnimation.FormattingEnabled = true;
			this.cboAnimation.Location = new System.Drawing.Point(333, 27);
			this.cboAnimation.Name = "cboAnimation";
			this.cboAnimation.Size = new System.Drawing.Size(249, 21);
			this.cboAnimation.TabIndex = 3;
			this.cboAnimation.SelectedIndexChanged += new System.EventHandler(this.cboAnimation_SelectedIndexChanged);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(274, 30);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(53, 13);
			this.label1.TabIndex = 4;
			this.label1.Text = "Animation";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(291, 54);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(36, 13);
			this.label2.TabIndex = 6;
			this.label2.Text = "Frame";
			// 
			// cboFrame
			// 
			this.cboFrame.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboFrame.FormattingEnabled = true;
			this.cboFrame.Location = new System.Drawing.Point(333, 51);
			this.cboFrame.Name = "cboFrame";
			this.cboFrame.Size = new System.Drawing.Size(95, 21);
			this.cboFrame.TabIndex = 5;
			this.cboFrame.SelectedIndexChanged += new System.EventHandler(this.cboFrame_SelectedIndexChanged);
			// 
			// picTile
			// 
			this.picTile.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.picTile.Location = new System.Drawing.Point(307, 289);
			this.picTile.Name = "picTile";
			this.picTile.Size = new System.Drawing.Size(66, 66);
			this.picTile.TabIndex = 7;
			this.picTile.TabStop = false;
			// 
			// btnAnimate
			// 
			this.btnAnimate.Location = new System.Drawing.Point(479, 51);
			this.btnAnimate.Name = "btnAnimate";
			this.btnAnimate.Size = new System.Drawing.Size(103, 24);
			this.btnAnimate.TabIndex = 8;
			this.btnAnimate.Text = "Animate";
			this.btnAnimate.UseVisualStyleBackColor = true;
			this.btnAnimate.Click += new System.EventHandler(this.btnAnimate_Click);
			// 
			// btnFrameLeft
			// 
			this.btnFrameLeft.Location = new System.Drawing.Point(434, 51);
			this.btnFrameLeft.Name = "btnFrameLeft";
			this.btnFrameLeft.Size = new System.Drawing.Size(17, 24);
			this.btnFrameLeft.TabIndex = 9;
			this.btnFrameLeft.Text = "<";
			this.btnFrameLeft.UseVisualStyleBackColor = true;
			this.btnFrameLeft.Click += new System.EventHandler(this.btnFrameLeft_Click);
			// 
			// btnFrameRight
			// 
			this.btnFrameRight.Location = new System.Drawing.Point(456, 51);
			this.btnFrameRight.Name = "btnFrameRight";
			this.btnFrameRight.Size = new System.Drawing.Size(17, 24);
			this.btnFrameRight.TabIndex = 10;
			this.btnFrameRight.Text = ">";
			this.btnFrameRight.UseVisualStyleBackColor = true;
			this.btnFrameRight.Click += new System.EventHandler(this.btnFrameRight_Click);
			// 
			// grpProperties
			// 
			this.grpProperties.Controls.Add(this.label9);
			this.grpProperties.Controls.Add(this.label8);
			this.grpProperties.Controls.Add(this.label7);
			this.grpProperties.Controls.Add(this.txtEnemColDur);
			this.grpProperties.Controls.Add(this.label6);
			this.grpProperties.Controls.Add(this.txtPalDur);
			this.grpProperties.Controls.Add(this.label5);
			this.grpProperties.Controls.Add(this.txtFrameDur);
			this.grpProperties.Controls.Add(this.label4);
			this.grpProperties.Controls.Add(this.picEnemyColour);
			this.grpProperties.Controls.Add(this.label3);
			this.grpProperties.Location = new System.Drawing.Point(274, 84);
			this.grpProperties.Name = "grpProperties";
			this.grpProperties.Size = new System.Drawing.Size(308, 199);
			this.grpProperties.TabIndex = 11;
			this.grpProperties.TabStop = false;
			this.grpProperties.Text = "Properties";
			// 
			// label9
			// 
			this.label9.AutoSize = true;
			this.label9.Location = new System.Drawing.Point(228, 110);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(76, 13);
			this.label9.TabIndex = 10;
			this.label9.Text = "/60th seconds";
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(226, 84);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(76, 13);
			this.label8.TabIndex = 9;
			this.label8.Text = "/60th seconds";
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(226, 58);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(76, 13);
			this.label7.TabIndex = 8;
			this.label7.Text = "/60th seconds";
			// 
			// txtEnemColDur
			// 
			this.txtEnemColDur.Location = new System.Drawing.Point(182, 107);
			this.txtEnemColDur.Name = "txtEnemColDur";
			this.txtEnemColDur.Size = new System.Drawing.Size(40, 20);
			this.txtEnemColDur.TabIndex = 7;
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(25, 110);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(151, 13);
			this.label6.TabIndex = 6;
			this.label6.Text = "Enemy colour-change duration";
			// 
			// txtPalDur
			// 
			this.txtPalDur.Location = new System.Drawing.Point(182, 81);
			this.txtPalDur.Name = "txtPalDur";
			this.txtPalDur.Size = new System.Drawing.Size(40, 20);
			this.txtPalDur.TabIndex = 5;
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(25, 84);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(81, 13);
			this.label5.TabIndex = 4;
			this.label5.Text = "Palette duration";
			// 
			// txtFrameDur
			// 
			this.txtFrameDur.Location = new System.Drawing.Point(182, 55);
			this.txtFrameDur.Name = "txtFrameDur";
			this.txtFrameDur.Size = new System.Drawing.Size(40, 20);
			this.txtFrameDur.TabIndex = 3;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(25, 58);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(77, 13);
			this.label4.TabIndex = 2;
			this.label4.Text = "Frame duration";
			// 
			// picEnemyColour
			// 
			this.picEnemyColour.Location = new System.Drawing.Point(182, 17);
			this.picEnemyColour.Name = "picEnemyColour";
			this.picEnemyColour.Size = new System.Drawing.Size(32, 32);
			this.picEnemyColour.TabIndex = 1;
			this.picEnemyColour.TabStop = false;
			this.picEnemyColour.Click += new System.EventHandler(this.picEnemyColour_Click);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(25, 27);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(96, 13);
			this.label3.TabIndex = 0;
			this.label3.Text = "Enemy flash colour";
			// 
			// dlgColour
			// 
			this.dlgColour.AnyColor = true;
			this.dlgColour.FullOpen = true;
			// 
			// picPalette
			// 
			this.picPalette.Location = new System.Drawing.Point(379, 289);
			this.picPalette.Name = "picPalette";
			this.picPalette.Size = new System.Drawing.Size(48, 48);
			this.picPalette.TabIndex = 12;
			this.picPalette.TabStop = false;
			this.picPalette.Visible = false;
			// 
			// btnApply
			// 
			this.btnApply.Location = new System.Drawing.Point(456, 289);
			this.btnApply.Name = "btnApply";
			this.btnApply.Size = new System.Drawing.Size(126, 24);
			this.btnApply.TabIndex = 13;
			this.btnApply.Text = "Apply changes";
			this.btnApply.UseVisualStyleBackColor = true;
			this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
			// 
			// frmMain
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(594, 371);
			this.Controls.Add(this.btnApply);
			this.Controls.Add(this.picPalette);
			this.Controls.Add(this.grpProperties);
			this.Controls.Add(this.btnFrameRight);
			this.Controls.Add(this.btnFrameLeft);
			this.Controls.Add(this.btnAnimate);
			this.Controls.Add(this.picTile);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.cboFrame);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.cboAnimation);
			this.Controls.Add(this.picTileset);
			this.Controls.Add(this.picMain);
			this.Controls.Add(this.menuStrip1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MainMenuStrip = this.menuStrip1;
			this.MaximizeBox = false;
			this.Name = "frmMain";
			this.Text = "PSI Animation Editor";
			this.Load += new System.EventHandler(this.frmMain_Load);
			this.menuStrip1.ResumeLayout(false);
			this.menuStrip1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.picMain)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.picTileset)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.picTile)).EndInit();
			this.grpProperties.ResumeLayout(false);
			this.grpProperties.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.picEnemyColour)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.picPalette)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#endregion

		#region Meat

		#region Control
		/// <summary>
		/// Returns -1 when the user cancels or applying or saving fails, so exit and form closing
		/// can stop; 0 once the editor is reset.
		/// </summary>
		private int CloseROM()
		{
			DialogResult drResult;
			int result;
			drResult = MessageBox.Show("Do you want to save your changes?","Save?",MessageBoxButtons.YesNoCancel);
			// Yes runs ApplyStuff and then SaveStuff, which applies again before writing; No goes
			// straight to the reset.
			if(drResult==DialogResult.Yes)
			{
				result = ApplyStuff();
				if(result == -1)
					return -1;
				if(SaveStuff() == -1)
					return -1;
			}
			else if(drResult==DialogResult.Cancel)
				return -1;
			// ROMLoaded is cleared before the refreshes so that each Paint handler draws its blank
			// background. Anims, Tilesets and ROMPath keep their contents until the next load.
			ROMLoaded = false;
			EnableControls(false);
			this.txtFrameDur.Text = "";
			this.txtPalDur.Text = "";
			this.txtEnemColDur.Text = "";
			this.cboAnimation.Items.Clear();
			this.cboFrame.Items.Clear();
			this.picMain.Refresh();
			this.picTileset.Refresh();
			this.picTile.Refresh();
			this.picPalette.Refresh();
			this.picEnemyColour.Refresh();
			return 0;
		}

		/// <summary>
		/// Disabled controls get no mouse events. picEnemyColour_Click does not check ROMLoaded, so
		/// disabling its picture box is what keeps it from running before a ROM loads.
		/// </summary>
		private void EnableControls(bool enab)
		{
			this.mnuApply.Enabled = enab;
			this.mnuSave.Enabled = enab;
			this.mnuClose.Enabled = enab;
			this.btnApply.Enabled = enab;
			this.btnAnimate.Enabled = enab;
			this.btnFrameLeft.Enabled = enab;
			this.btnFrameRight.Enabled = enab;
			this.picEnemyColour.Enabled = enab;
			this.picPalette.Enabled = enab;
			this.picTile.Enabled = enab;
			this.picMain.Enabled = enab;
		}
		#endregion

		#region Graphics
		private void picMain_Paint(System.Object sender, PaintEventArgs e)
		{
			if(ROMLoaded)
			{
				// h is the column and v the row, and CurrAnim.GetTile takes (frame, row, column),
				// the same order picMain_MouseUp uses. The tile at row 2, column 5 is drawn at
				// (40,16), and 32 tiles of 8 pixels fill the 256-pixel box.
				for(int h=0;h<32;h++)
				{
					for(int v=0;v<32;v++)
						e.Graphics.DrawImage(Tilesets[CurrAnimIndex].GetTile(CurrAnim.GetTile(CurrFrame,v,h)),h*8,v*8);
				}
			}
			else
				using(SolidBrush brush = new SolidBrush(picMain.BackColor))
					e.Graphics.FillRectangle(brush,0,0,256,256);
		}

		private void picTileset_Paint(System.Object sender, PaintEventArgs e)
		{
			if(ROMLoaded)
			{
				// Outlines the cell at column CurrTile%32 and row CurrTile/32, starting one pixel
				// up and to the left so the outline lies in the gap around the 8-pixel tile. For
				// tile 35 the rectangle starts at (26,8).
				e.Graphics.DrawRectangle(Pens.Orange,new Rectangle((CurrTile % 32)*9-1,((CurrTile-(CurrTile % 32))/32)*9-1,9,9));
				// Each tile sits in a 9-pixel cell, leaving a 1-pixel gap; 32 by 8 cells cover 288
				// by 72 pixels of the 289 by 73 box.
				for(int v=0;v<8;v++)
				{
					for(int h=0;h<32;h++)
						e.Graphics.DrawImage(Tilesets[CurrAnimIndex].GetTile(h+v*32),h*9,v*9);
				}
			}
			else
				using(SolidBrush brush = new SolidBrush(picTileset.BackColor))
					e.Graphics.FillRectangle(brush,0,0,289,73);
		}

		private void picTile_Paint(System.Object sender, PaintEventArgs e)
		{
			if(ROMLoaded)
			{
				// Enlarges the current tile eightfold: each of its 64 pixels, read through
				// FastPixel, becomes an 8 by 8 square, 64 by 64 in all.
				FastPixel fpTmp = new FastPixel();
				fpTmp.New(Tilesets[CurrAnimIndex].GetTile(CurrTile));
				fpTmp.Lock();
				for(int v=0;v<8;v++)
				{
					for(int h=0;h<8;h++)
						using(SolidBrush brush = new SolidBrush(fpTmp.GetPixel(h,v)))
							e.Graphics.FillRectangle(brush,new Rectangle(h*8,v*8,8,8));
				}
				fpTmp.Unlock(false);
			}
			else
				using(SolidBrush brush = new SolidBrush(picTile.BackColor))
					e.Graphics.FillRectangle(brush,new Rectangle(0,0,64,64));
		}

		private void picEnemyColour_Paint(System.Object sender, PaintEventArgs e)
		{
			if(ROMLoaded)
				using(SolidBrush brush = new SolidBrush(CurrAnim.EnemFlash))
					e.Graphics.FillRectangle(brush,new Rectangle(0,0,32,32));
			else
				using(SolidBrush brush = new SolidBrush(picEnemyColour.BackColor))
					e.Graphics.FillRectangle(brush,new Rectangle(0,0,32,32));
		}

		private void picPalette_Paint(System.Object sender, PaintEventArgs e)
		{
			if(ROMLoaded)
			{
				// Shows CurrAnim.GetColor(0) to (3) as a 2 by 2 grid of 24-pixel squares: 0 and 1
				// on the top row, 2 and 3 below.
				for(int v=0;v<2;v++)
				{
					for(int h=0;h<2;h++)
						using(SolidBrush brush = new SolidBrush(CurrAnim.GetColor(h+(v*2))))
							e.Graphics.FillRectangle(brush,new Rectangle(h*24,v*24,24,24));
				}
			}
		}
		#endregion

		#region BetterMenuItems
		private void mnuOpen_Click(object sender, EventArgs e)
		{
			DialogResult drResult;
			drResult = dlg.ShowDialog();
			if(drResult == DialogResult.OK)
				LoadStuff(dlg.FileName);
		}

		private void LoadStuff(string pathName)
		{
			int result;
			result = ROM.OpenROM(pathName);
			// On this failure the method returns before ROMPath or ROMLoaded change.
			if(result == -1)
			{
				MessageBox.Show("This ROM isn't a valid 4MB EB ROM.");
				return;
			}
			// Save writes back to the file whose data ROM now holds.
			ROMPath = pathName;
			result = ROM.LoadAnims(Anims,ref Tilesets);
			if(result<0)
			{
				// A failed load returns -(index+1), a tileset failure, or -(AnimCount+index+1), an
				// arrangement failure.
				if(result >= -PSIAnim.AnimCount)
					MessageBox.Show("The following animation's tileset didn't decompress correctly:\n\n"+ROM.AnimNames[-(result+1)]+"\n\nThe data stopped saving at that point.","Decompression error",MessageBoxButtons.OK,MessageBoxIcon.Hand);
				if(result < -PSIAnim.AnimCount)
					MessageBox.Show("The following animation's arrangement didn't decompress correctly:\n\n"+ROM.AnimNames[-(result+1)-PSIAnim.AnimCount]+"\n\nThe data stopped saving at that point.","Decompression error",MessageBoxButtons.OK,MessageBoxIcon.Hand);
				// Some animations are now this file's and the rest the last file's: none may be saved.
				ROMLoaded = false;
				EnableControls(false);
				return;
			}
			ROMLoaded = true;
			// Guards cboAnimation's handler while the list is rebuilt. Setting SelectedIndex to 0
			// afterwards runs the handler once, which loads animation 0 and its frame list. Items
			// are labelled with the index in two hex digits, so animation 10 reads "0A: ".
			ROMLoading = true;
			this.cboAnimation.Items.Clear();
			this.cboFrame.Items.Clear();
			for(int c=0;c<PSIAnim.AnimCount;c++)
				this.cboAnimation.Items.Add(c.ToString("X2")+": "+ROM.AnimNames[c]);
			ROMLoading = false;
			this.cboAnimation.SelectedIndex = 0;
			EnableControls(true);
		}

		private int ApplyStuff()
		{
			try
			{
				// byte.Parse throws on empty or non-numeric text or a value above 255, and the
				// catch returns -1. The fields are set one by one, so values parsed before a
				// failing box are already on CurrAnim; Anims is updated only when all three parse.
				CurrAnim.FrameDur = byte.Parse(this.txtFrameDur.Text);
				CurrAnim.PalDur = byte.Parse(this.txtPalDur.Text);
				CurrAnim.EnemyColorDur = byte.Parse(this.txtEnemColDur.Text);
				// Stores a new PSIAnim built from CurrAnim rather than CurrAnim itself.
				Anims[CurrAnimIndex] = new PSIAnim(CurrAnim);
				this.picMain.Refresh();
				this.picTileset.Refresh();
				this.picTile.Refresh();
				this.picPalette.Refresh();
			}
			catch(Exception ex)
			{
				MessageBox.Show("There was an error while applying the changes:\n"+ex.Message,"Error",MessageBoxButtons.OK,MessageBoxIcon.Hand);
				return -1;
			}
			return 0;
		}

		/// <summary>
		/// Returns -1 when applying or compressing fails, else 0.
		/// </summary>
		private int SaveStuff()
		{
			int result;
			result = ApplyStuff();
			if(result == -1)
				return -1;
			// Marks the title and disables the controls; DoEvents lets the window repaint before
			// WriteAnims runs on this thread.
			this.Text = Application.ProductName+" "+Application.ProductVersion+" - Saving...";
			EnableControls(false);
			Application.DoEvents();
			result = ROM.WriteAnims(Anims,Tilesets);
			// WriteAnims reports the failing animation as -(index+1), so -3 names animation 2.
			// WriteROM runs only when every animation compresses.
			if(result<0)
			{
				MessageBox.Show("The following animation didn't compress correctly:\n\n"+ROM.AnimNames[-(result+1)]+"\n\nThe data stopped saving at that point.","Compression error",MessageBoxButtons.OK,MessageBoxIcon.Hand);
				this.Text = Application.ProductName+" "+Application.ProductVersion;
				EnableControls(true);
				return -1;
			}
			this.ROM.WriteROM(ROMPath);
			this.Text = Application.ProductName+" "+Application.ProductVersion;
			EnableControls(true);
			this.picMain.Refresh();
			this.picTileset.Refresh();
			this.picTile.Refresh();
			this.picPalette.Refresh();
			return 0;
		}
		#endregion

		private void cboAnimation_SelectedIndexChanged(object sender, EventArgs e)
		{
			if(ROMLoading)
				return;
			CurrAnimIndex = this.cboAnimation.SelectedIndex;
			this.cboFrame.Items.Clear();
			CurrAnim = new PSIAnim(Anims[CurrAnimIndex]);
			ROMLoading = true;
			// Guarded so that adding items doesn't trigger the frame handler. Setting
			// SelectedIndex to 0 afterwards runs it once; it sets CurrFrame and repaints picMain,
			// which is why picMain is not refreshed here.
			for(int c=0;c<CurrAnim.Frames;c++)
				this.cboFrame.Items.Add(c.ToString());
			this.txtFrameDur.Text = CurrAnim.FrameDur.ToString();
			this.txtPalDur.Text = CurrAnim.PalDur.ToString();
			this.txtEnemColDur.Text = CurrAnim.EnemyColorDur.ToString();
			ROMLoading = false;
			this.cboFrame.SelectedIndex = 0;
			this.picTileset.Refresh();
			this.picTile.Refresh();
			this.picEnemyColour.Refresh();
			this.picPalette.Refresh();
		}

		private void cboFrame_SelectedIndexChanged(object sender, EventArgs e)
		{
			if(ROMLoading)
				return;
			// The arrow buttons also move frames by changing SelectedIndex, so CurrFrame is
			// updated here for them too.
			CurrFrame = this.cboFrame.SelectedIndex;
			this.picMain.Refresh();
		}

		private void picTileset_Click(object sender, MouseEventArgs e)
		{
			// Each tileset cell is 9 pixels wide and tall; a click at (30,12) gives column 3, row
			// 1, so tile 35. A click in the last pixel column or row is kept in column 31 or row 7.
			CurrTile = Math.Min((e.X-e.X%9)/9,31) + Math.Min((e.Y-e.Y%9)/9,7)*32;
			this.picTile.Refresh();
			this.picTileset.Refresh();
		}

		private void picMain_MouseUp(object sender, MouseEventArgs e)
		{
			int HorzTile,VertTile;
			if(ROMLoaded && e.Button==MouseButtons.Left)
			{
				// MouseUp can report a point outside the box after a drag, so both axes are
				// clamped to 0 to 31. A release at (100,-5) gives column 12 and row 0.
				HorzTile = Math.Max(Math.Min((e.X-(e.X%8))/8,31),0);
				VertTile = Math.Max(Math.Min((e.Y-(e.Y%8))/8,31),0);
				// With Shift held, the click picks up the tile under the cursor as CurrTile;
				// without Shift, it stamps CurrTile into the current frame.
				if(HoldingShift)
				{
					CurrTile = CurrAnim.GetTile(CurrFrame,VertTile,HorzTile);
					this.picTileset.Refresh();
					this.picTile.Refresh();
				}
				else
				{
					CurrAnim.SetTile(CurrFrame,VertTile,HorzTile,(byte)CurrTile);
					this.picMain.Refresh();
				}
			}
		}

		private void btnAnimate_Click(object sender, EventArgs e)
		{
			// Plays each frame once, 60 ms apart, by blocking this thread. Refresh paints at once,
			// and ROMLoading stops cboFrame's handler from repeating that work. The frame and
			// combo box are left on the last frame.
			ROMLoading = true;
			for(int c=0;c<CurrAnim.Frames;c++)
			{
				this.CurrFrame = c;
				this.cboFrame.SelectedIndex = c;
				this.picMain.Refresh();
				Thread.Sleep(60);
			}
			ROMLoading = false;
		}

		private void btnFrameLeft_Click(object sender, EventArgs e)
		{
			// The bound is checked on CurrFrame, so SelectedIndex stays within 0 to Frames-1.
			if(CurrFrame > 0)
				this.cboFrame.SelectedIndex -= 1;
		}

		private void btnFrameRight_Click(object sender, EventArgs e)
		{
			if(CurrFrame < CurrAnim.Frames-1)
				this.cboFrame.SelectedIndex += 1;
		}

		private void picEnemyColour_Click(object sender, EventArgs e)
		{
			DialogResult drRes;
			// The dialog opens on the current flash colour. Cancel leaves CurrAnim as it was, and
			// OK changes only CurrAnim, like tile edits.
			dlgColour.Color = CurrAnim.EnemFlash;
			drRes = dlgColour.ShowDialog();
			if(drRes == DialogResult.OK)
			{
				CurrAnim.EnemFlash = dlgColour.Color;
				this.picEnemyColour.Refresh();
			}
		}

		private void frmMain_Load(object sender, EventArgs e)
		{
			this.Text = Application.ProductName+" "+Application.ProductVersion;
		}

		/// <summary>
		/// SaveStuff and ApplyStuff show their own error messages, so the menu and button handlers
		/// drop the return value.
		/// </summary>
		private void mnuSave_Click(object sender, EventArgs e)
		{
			SaveStuff();
		}

		private void mnuApply_Click(object sender, EventArgs e)
		{
			ApplyStuff();
		}

		private void btnApply_Click(object sender, EventArgs e)
		{
			ApplyStuff();
		}

		private void mnuClose_Click(object sender, EventArgs e)
		{
			CloseROM();
		}

		private void mnuExit_Click(object sender, EventArgs e)
		{
			// With no ROM open, result stays 0 and the app exits. A -1 from CloseROM, on Cancel or
			// a failed save, keeps it open. CloseROM clears ROMLoaded, so the FormClosing that
			// Application.Exit raises doesn't ask again.
			int result = 0;
			if(ROMLoaded)
				result = CloseROM();
			if(result == -1)
				return;
			Application.Exit();
		}

		private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
		{
			int result = 0;
			if(ROMLoaded)
			{
				// Setting e.Cancel keeps the window open when the user cancels or applying or
				// saving fails.
				result = CloseROM();
				if(result == -1)
					e.Cancel = true;
			}
		}
		#endregion
	}
}
