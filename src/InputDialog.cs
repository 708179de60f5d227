/*
 * Shows a modal one-line text prompt and returns what was typed, or null if the user backs out.
 * Prompt sets the owner, title and starting text, then shows the form modally and turns the dialog
 * result into the return value. Enter and Esc close the form because the buttons carry dialog
 * results and are set as AcceptButton and CancelButton.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

public class InputDialog : Form
{
    private IContainer components = null;
    private Button btnCancel;
    private Button btnOK;
    private TextBox txtUserInput;

    public InputDialog()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Returns null on Cancel, Esc or close, and the typed text, possibly "", on OK or Enter.
    /// </summary>
    public string Prompt(Form parent, string title = "Text Input", string defValue = null)
    {
        Owner = parent;
        // CenterParent only takes effect because the dialog is shown modally with an owner.
        StartPosition = FormStartPosition.CenterParent;
        Text = title;
        // This runs on every call, so text left from an earlier Prompt on the same instance is
        // replaced, and a null default gives an empty box.
        txtUserInput.Text = defValue ?? String.Empty;

        return ShowDialog(parent) == DialogResult.OK
            ? txtUserInput.Text
            : null;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
            components?.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        btnCancel = new Button();
        btnOK = new Button();
        txtUserInput = new TextBox();
        SuspendLayout();
        // 
        // btnCancel
        // 
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new System.Drawing.Point(236, 7);
        btnCancel.Margin = new Padding(2, 2, 2, 2);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new System.Drawing.Size(74, 28);
        btnCancel.TabIndex = 2;
        btnCancel.Text = "Cancel";
        btnCancel.UseVisualStyleBackColor = true;
        // 
        // btnOK
        // 
        btnOK.DialogResult = DialogResult.OK;
        btnOK.Location = new System.Drawing.Point(158, 7);
        btnOK.Margin = new Padding(2, 2, 2, 2);
        btnOK.Name = "btnOK";
        btnOK.Size = new System.Drawing.Size(74, 28);
        btnOK.TabIndex = 1;
        btnOK.Text = "OK";
        btnOK.UseVisualStyleBackColor = true;
        // 
        // txtUserInput
        // 
        txtUserInput.BackColor = System.Drawing.SystemColors.Window;
        txtUserInput.Location = new System.Drawing.Point(8, 12);
        txtUserInput.Margin = new Padding(2, 2, 2, 2);
        txtUserInput.Name = "txtUserInput";
        txtUserInput.Size = new System.Drawing.Size(137, 20);
        txtUserInput.TabIndex = 0;
        // 
        // InputDialog
        // 
        AcceptButton = btnOK;
        AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new System.Drawing.Size(318, 44);
        Controls.Add(txtUserInput);
        Controls.Add(btnOK);
        Controls.Add(btnCancel);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        Margin = new Padding(2, 2, 2, 2);
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "UserInputBox";
        ShowInTaskbar = false;
        Text = "";
        ResumeLayout(false);
        PerformLayout();
    }
}
