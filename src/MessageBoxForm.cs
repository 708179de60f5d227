/*
 * Shows a modal message box with OK and Cancel buttons, an optional checkbox and a question or
 * warning icon. Each public method sets the caption, text and icon, then calls ShowDialog and
 * returns the DialogResult of the button pressed. The layout is built from docked, auto-sizing
 * panels.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

public class MessageBoxForm : Form
{
    private IContainer components;

    private Button cancelButton;

    private Button okButton;

    private CheckBox optionCheckBox;

    private Label messageLabel;

    private PictureBox iconPictureBox;

    private Panel iconPanel;

    private Panel contentPanel;

    private Panel messagePanel;

    private Panel checkBoxPanel;

    private Panel buttonPanel;

    private Panel buttonSpacerPanel;

    private Panel iconFillPanel;

    public MessageBoxForm()
    {
        InitializeComponent();
        // Set after the layout is built, so font-based auto-scaling resizes the controls to the
        // system message-box font.
        Font = SystemFonts.MessageBoxFont;
    }

    public DialogResult ShowOptionDialog(Form owner, string caption, string text, string optionText, MessageBoxIcon icon, out bool optionChecked)
    {
        Owner = owner;
        // Only Question and Exclamation get an icon; any other value leaves the picture box empty.
        if (icon == MessageBoxIcon.Question)
        {
            iconPictureBox.Image = SystemIcons.Question.ToBitmap();
            Icon = SystemIcons.Question;
        }
        else if (icon == MessageBoxIcon.Exclamation)
        {
            iconPictureBox.Image = SystemIcons.Warning.ToBitmap();
            Icon = SystemIcons.Warning;
        }
        Text = caption;
        messageLabel.Text = text;
        optionCheckBox.Text = optionText;
        DialogResult result = ShowDialog();
        // Read after the dialog closes, so it holds the user's final choice.
        optionChecked = optionCheckBox.Checked;
        return result;
    }

    public DialogResult ShowMessageDialog(Form owner, string caption, string text, MessageBoxIcon icon)
    {
        Owner = owner;
        if (icon == MessageBoxIcon.Question)
        {
            iconPictureBox.Image = SystemIcons.Question.ToBitmap();
            Icon = SystemIcons.Question;
        }
        else if (icon == MessageBoxIcon.Exclamation)
        {
            iconPictureBox.Image = SystemIcons.Warning.ToBitmap();
            Icon = SystemIcons.Warning;
        }
        Text = caption;
        messageLabel.Text = text;
        optionCheckBox.Enabled = false;
        // Index 1 is checkBoxPanel, since InitializeComponent adds the message, checkbox and
        // button panels in that order; removing it drops the checkbox row.
        contentPanel.Controls.RemoveAt(1);
        return ShowDialog();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Controls added last dock first, so in buttonPanel Cancel sits rightmost, then the spacer,
    /// then OK.
    /// </summary>
    private void InitializeComponent()
    {
        cancelButton = new Button();
        okButton = new Button();
        optionCheckBox = new CheckBox();
        messageLabel = new Label();
        iconPictureBox = new PictureBox();
        iconPanel = new Panel();
        iconFillPanel = new Panel();
        contentPanel = new Panel();
        messagePanel = new Panel();
        checkBoxPanel = new Panel();
        buttonPanel = new Panel();
        buttonSpacerPanel = new Panel();
        ((ISupportInitialize)iconPictureBox).BeginInit();
        iconPanel.SuspendLayout();
        contentPanel.SuspendLayout();
        messagePanel.SuspendLayout();
        checkBoxPanel.SuspendLayout();
        buttonPanel.SuspendLayout();
        SuspendLayout();
        // 
        // cancelButton
        // 
        cancelButton.DialogResult = DialogResult.Cancel;
        cancelButton.Dock = DockStyle.Right;
        cancelButton.Location = new Point(219, 0);
        cancelButton.Name = "cancelButton";
        cancelButton.Size = new Size(75, 28);
        cancelButton.TabIndex = 0;
        cancelButton.Text = "Cancel";
        cancelButton.UseVisualStyleBackColor = true;
        // 
        // okButton
        // 
        okButton.DialogResult = DialogResult.OK;
        okButton.Dock = DockStyle.Right;
        okButton.Location = new Point(138, 0);
        okButton.Name = "okButton";
        okButton.Size = new Size(75, 28);
        okButton.TabIndex = 1;
        okButton.Text = "OK";
        okButton.UseVisualStyleBackColor = true;
        // 
        // optionCheckBox
        // 
        optionCheckBox.AutoSize = true;
        optionCheckBox.Dock = DockStyle.Fill;
        optionCheckBox.Location = new Point(0, 0);
        optionCheckBox.Name = "optionCheckBox";
        optionCheckBox.Size = new Size(294, 17);
        optionCheckBox.TabIndex = 2;
        optionCheckBox.Text = "Option";
        optionCheckBox.UseVisualStyleBackColor = true;
        // 
        // messageLabel
        // 
        messageLabel.AutoSize = true;
        messageLabel.Dock = DockStyle.Fill;
        messageLabel.Location = new Point(0, 0);
        messageLabel.MaximumSize = new Size(294, 0);
        messageLabel.Name = "messageLabel";
        messageLabel.Size = new Size(162, 13);
        messageLabel.TabIndex = 3;
        messageLabel.Text = "Message";
        // 
        // iconPictureBox
        // 
        iconPictureBox.Dock = DockStyle.Top;
        iconPictureBox.Location = new Point(12, 12);
        iconPictureBox.MinimumSize = new Size(32, 32);
        iconPictureBox.Name = "iconPictureBox";
        iconPictureBox.Size = new Size(32, 32);
        iconPictureBox.SizeMode = PictureBoxSizeMode.Zoom;
        iconPictureBox.TabIndex = 4;
        iconPictureBox.TabStop = false;
        // 
        // iconPanel
        // 
        iconPanel.AutoSize = true;
        iconPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        iconPanel.Controls.Add(iconFillPanel);
        iconPanel.Controls.Add(iconPictureBox);
        iconPanel.Dock = DockStyle.Left;
        iconPanel.Location = new Point(0, 0);
        iconPanel.MinimumSize = new Size(44, 0);
        iconPanel.Name = "iconPanel";
        iconPanel.Padding = new Padding(12, 12, 0, 12);
        iconPanel.Size = new Size(44, 109);
        iconPanel.TabIndex = 5;
        // 
        // iconFillPanel
        // 
        iconFillPanel.Dock = DockStyle.Fill;
        iconFillPanel.Location = new Point(12, 44);
        iconFillPanel.Name = "iconFillPanel";
        iconFillPanel.Size = new Size(32, 53);
        iconFillPanel.TabIndex = 5;
        // 
        // contentPanel
        // 
        contentPanel.AutoSize = true;
        contentPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        contentPanel.Controls.Add(messagePanel);
        contentPanel.Controls.Add(checkBoxPanel);
        contentPanel.Controls.Add(buttonPanel);
        contentPanel.Dock = DockStyle.Fill;
        contentPanel.Location = new Point(44, 0);
        contentPanel.Name = "contentPanel";
        contentPanel.Padding = new Padding(12);
        contentPanel.Size = new Size(318, 109);
        contentPanel.TabIndex = 6;
        // 
        // messagePanel
        // 
        messagePanel.AutoSize = true;
        messagePanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        messagePanel.Controls.Add(messageLabel);
        messagePanel.Dock = DockStyle.Fill;
        messagePanel.Location = new Point(12, 12);
        messagePanel.Name = "messagePanel";
        messagePanel.Padding = new Padding(0, 0, 0, 12);
        messagePanel.Size = new Size(294, 34);
        messagePanel.TabIndex = 4;
        // 
        // checkBoxPanel
        // 
        checkBoxPanel.AutoSize = true;
        checkBoxPanel.Controls.Add(optionCheckBox);
        checkBoxPanel.Dock = DockStyle.Bottom;
        checkBoxPanel.Location = new Point(12, 46);
        checkBoxPanel.Name = "checkBoxPanel";
        checkBoxPanel.Padding = new Padding(0, 0, 0, 6);
        checkBoxPanel.Size = new Size(294, 23);
        checkBoxPanel.TabIndex = 5;
        // 
        // buttonPanel
        // 
        buttonPanel.Controls.Add(okButton);
        buttonPanel.Controls.Add(buttonSpacerPanel);
        buttonPanel.Controls.Add(cancelButton);
        buttonPanel.Dock = DockStyle.Bottom;
        buttonPanel.Location = new Point(12, 69);
        buttonPanel.Name = "buttonPanel";
        buttonPanel.Size = new Size(294, 28);
        buttonPanel.TabIndex = 6;
        // 
        // buttonSpacerPanel
        // 
        buttonSpacerPanel.Dock = DockStyle.Right;
        buttonSpacerPanel.Location = new Point(213, 0);
        buttonSpacerPanel.Name = "buttonSpacerPanel";
        buttonSpacerPanel.Size = new Size(6, 28);
        buttonSpacerPanel.TabIndex = 2;
        // 
        // MessageBoxForm
        // 
        AcceptButton = okButton;
        AutoScaleDimensions = new SizeF(6f, 13f);
        AutoScaleMode = AutoScaleMode.Font;
        AutoSize = true;
        AutoSizeMode = AutoSizeMode.GrowAndShrink;
        CancelButton = cancelButton;
        ClientSize = new Size(362, 109);
        Controls.Add(contentPanel);
        Controls.Add(iconPanel);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        MinimumSize = new Size(378, 39);
        Name = "MessageBoxForm";
        StartPosition = FormStartPosition.CenterParent;
        Text = "Message";
        ((ISupportInitialize)iconPictureBox).EndInit();
        iconPanel.ResumeLayout(false);
        contentPanel.ResumeLayout(false);
        contentPanel.PerformLayout();
        messagePanel.ResumeLayout(false);
        messagePanel.PerformLayout();
        checkBoxPanel.ResumeLayout(false);
        checkBoxPanel.PerformLayout();
        buttonPanel.ResumeLayout(false);
        ResumeLayout(false);
        PerformLayout();
    }
}
