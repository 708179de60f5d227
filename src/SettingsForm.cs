/*
 * Builds a fixed-size settings dialog from three group boxes: audio settings across the top, a
 * name changer panel below it (user list, two-column message list, connection fields, read-only
 * path readouts), and an exclusions column on the right. The constructor runs InitializeComponent,
 * which creates and places every control but attaches no event handlers.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Fixed-size dialog with no icon or taskbar entry.
/// </summary>
public class SettingsForm : Form
{
    public SettingsForm()
    {
        // Must run first; until it returns, every control field below is still null.
        InitializeComponent();
    }

    /// <summary>
    /// Only disposes the components container when called from Dispose(); the base call releases
    /// the child controls.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Nothing in InitializeComponent assigns components, so it stays null and the
            // null-conditional call skips it.
            components?.Dispose();
        }
        // Called whether or not disposing is true, so the base Form always does its own cleanup.
        base.Dispose(disposing);
    }

    /// <summary>
    /// Designer-style setup: every control is created first, layout is suspended while properties
    /// and parent Controls lists are filled, then resumed once at the end so the form lays out in
    /// one pass. The numeric up-downs are wrapped in BeginInit/EndInit so Minimum, Maximum and
    /// Value (each 1 to 1000000, starting at 1) are checked together rather than one assignment at
    /// a time.
    /// </summary>
    void InitializeComponent()
    {
        exclusionsGroupBox = new GroupBox();
        readMessagesCheckBox = new CheckBox();
        exclusionTextBox = new TextBox();
        exclusionTextLabel = new Label();
        optionCheckBox = new CheckBox();
        chatterValueLabel = new Label();
        chatterCheckBox = new CheckBox();
        botNameLabel = new Label();
        commandCheckBox = new CheckBox();
        selfLabel = new Label();
        renameCheckBox = new CheckBox();
        lastMessageCheckBox = new CheckBox();
        autoResponderCheckBox = new CheckBox();
        enabledCheckBox = new CheckBox();
        audioGroupBox = new GroupBox();
        queueSkipButton = new Button();
        devicesButton = new Button();
        tutorialCheckBox = new CheckBox();
        audioPathGroupBox = new GroupBox();
        audioPathTextBox = new TextBox();
        audioChsTextBox = new TextBox();
        audioChsLabel = new Label();
        audioStreamTextBox = new TextBox();
        audioStreamLabel = new Label();
        audioMsgTextBox = new TextBox();
        audioMsgLabel = new Label();
        audioPathLabel = new Label();
        nameChangerGroupBox = new GroupBox();
        namePathGroupBox = new GroupBox();
        namePathTextBox = new TextBox();
        nameChsTextBox = new TextBox();
        nameChsLabel = new Label();
        nameStreamTextBox = new TextBox();
        nameStreamLabel = new Label();
        namePubTextBox = new TextBox();
        namePubLabel = new Label();
        namePathLabel = new Label();
        usersListBox = new ListBox();
        connectionGroupBox = new GroupBox();
        verifyButton = new Button();
        startButton = new Button();
        stopButton = new Button();
        accountTextBox = new TextBox();
        accountLabel = new Label();
        portTextBox = new TextBox();
        portLabel = new Label();
        messagesListView = new ListView();
        usernameColumnHeader = new ColumnHeader();
        messageColumnHeader = new ColumnHeader();
        selfNumericUpDown = new NumericUpDown();
        botNameNumericUpDown = new NumericUpDown();
        chatterNumericUpDown = new NumericUpDown();
        ((ISupportInitialize)selfNumericUpDown).BeginInit();
        ((ISupportInitialize)botNameNumericUpDown).BeginInit();
        ((ISupportInitialize)chatterNumericUpDown).BeginInit();
        exclusionsGroupBox.SuspendLayout();
        audioGroupBox.SuspendLayout();
        audioPathGroupBox.SuspendLayout();
        nameChangerGroupBox.SuspendLayout();
        namePathGroupBox.SuspendLayout();
        connectionGroupBox.SuspendLayout();
        SuspendLayout();
        // 
        // exclusionsGroupBox
        // 
        exclusionsGroupBox.Controls.Add(chatterNumericUpDown);
        exclusionsGroupBox.Controls.Add(botNameNumericUpDown);
        exclusionsGroupBox.Controls.Add(selfNumericUpDown);
        exclusionsGroupBox.Controls.Add(readMessagesCheckBox);
        exclusionsGroupBox.Controls.Add(exclusionTextBox);
        exclusionsGroupBox.Controls.Add(exclusionTextLabel);
        exclusionsGroupBox.Controls.Add(optionCheckBox);
        exclusionsGroupBox.Controls.Add(chatterValueLabel);
        exclusionsGroupBox.Controls.Add(chatterCheckBox);
        exclusionsGroupBox.Controls.Add(botNameLabel);
        exclusionsGroupBox.Controls.Add(commandCheckBox);
        exclusionsGroupBox.Controls.Add(selfLabel);
        exclusionsGroupBox.Controls.Add(renameCheckBox);
        exclusionsGroupBox.Controls.Add(lastMessageCheckBox);
        exclusionsGroupBox.Controls.Add(autoResponderCheckBox);
        exclusionsGroupBox.Controls.Add(enabledCheckBox);
        exclusionsGroupBox.Location = new Point(1105, 13);
        exclusionsGroupBox.Name = "exclusionsGroupBox";
        exclusionsGroupBox.Size = new Size(324, 412);
        exclusionsGroupBox.TabIndex = 62;
        exclusionsGroupBox.TabStop = false;
        exclusionsGroupBox.Text = "Exclusions";
        // 
        // readMessagesCheckBox
        // 
        readMessagesCheckBox.AutoSize = true;
        readMessagesCheckBox.Location = new Point(19, 375);
        readMessagesCheckBox.Name = "readMessagesCheckBox";
        readMessagesCheckBox.Size = new Size(124, 24);
        readMessagesCheckBox.TabIndex = 25;
        readMessagesCheckBox.Text = "Read messages";
        readMessagesCheckBox.UseVisualStyleBackColor = true;
        // 
        // exclusionTextBox
        // 
        exclusionTextBox.Location = new Point(19, 343);
        exclusionTextBox.Name = "exclusionTextBox";
        exclusionTextBox.Size = new Size(52, 26);
        exclusionTextBox.TabIndex = 24;
        exclusionTextBox.Text = "---";
        // 
        // exclusionTextLabel
        // 
        exclusionTextLabel.AutoSize = true;
        exclusionTextLabel.Location = new Point(77, 346);
        exclusionTextLabel.Name = "exclusionTextLabel";
        exclusionTextLabel.Size = new Size(141, 20);
        exclusionTextLabel.TabIndex = 23;
        exclusionTextLabel.Text = "label1";
        // 
        // optionCheckBox
        // 
        optionCheckBox.AutoSize = true;
        optionCheckBox.Location = new Point(19, 313);
        optionCheckBox.Name = "optionCheckBox";
        optionCheckBox.Size = new Size(108, 24);
        optionCheckBox.TabIndex = 22;
        optionCheckBox.Text = "checkBox1";
        optionCheckBox.UseVisualStyleBackColor = true;
        // 
        // chatterValueLabel
        // 
        chatterValueLabel.AutoSize = true;
        chatterValueLabel.Location = new Point(107, 283);
        chatterValueLabel.Name = "chatterValueLabel";
        chatterValueLabel.Size = new Size(127, 20);
        chatterValueLabel.TabIndex = 20;
        chatterValueLabel.Text = "label2";
        // 
        // chatterNumericUpDown
        // 
        chatterNumericUpDown.Location = new Point(19, 281);
        chatterNumericUpDown.Maximum = new decimal(new int[] { 1000000, 0, 0, 0 });
        chatterNumericUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
        chatterNumericUpDown.Name = "chatterNumericUpDown";
        chatterNumericUpDown.Size = new Size(82, 26);
        chatterNumericUpDown.TabIndex = 28;
        chatterNumericUpDown.Value = new decimal(new int[] { 1, 0, 0, 0 });
        // 
        // chatterCheckBox
        // 
        chatterCheckBox.AutoSize = true;
        chatterCheckBox.Location = new Point(19, 251);
        chatterCheckBox.Name = "chatterCheckBox";
        chatterCheckBox.Size = new Size(86, 24);
        chatterCheckBox.TabIndex = 19;
        chatterCheckBox.Text = "Chatter";
        chatterCheckBox.UseVisualStyleBackColor = true;
        // 
        // botNameLabel
        // 
        botNameLabel.AutoSize = true;
        botNameLabel.Location = new Point(107, 221);
        botNameLabel.Name = "botNameLabel";
        botNameLabel.Size = new Size(169, 20);
        botNameLabel.TabIndex = 17;
        botNameLabel.Text = "Bot Name";
        // 
        // botNameNumericUpDown
        // 
        botNameNumericUpDown.Location = new Point(19, 219);
        botNameNumericUpDown.Maximum = new decimal(new int[] { 1000000, 0, 0, 0 });
        botNameNumericUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
        botNameNumericUpDown.Name = "botNameNumericUpDown";
        botNameNumericUpDown.Size = new Size(82, 26);
        botNameNumericUpDown.TabIndex = 27;
        botNameNumericUpDown.Value = new decimal(new int[] { 1, 0, 0, 0 });
        // 
        // commandCheckBox
        // 
        commandCheckBox.AutoSize = true;
        commandCheckBox.Location = new Point(19, 189);
        commandCheckBox.Name = "commandCheckBox";
        commandCheckBox.Size = new Size(76, 24);
        commandCheckBox.TabIndex = 16;
        commandCheckBox.Text = "Command";
        commandCheckBox.UseVisualStyleBackColor = true;
        // 
        // selfLabel
        // 
        selfLabel.AutoSize = true;
        selfLabel.Location = new Point(107, 160);
        selfLabel.Name = "selfLabel";
        selfLabel.Size = new Size(170, 20);
        selfLabel.TabIndex = 14;
        selfLabel.Text = "Self";
        // 
        // selfNumericUpDown
        // 
        selfNumericUpDown.Location = new Point(19, 158);
        selfNumericUpDown.Maximum = new decimal(new int[] { 1000000, 0, 0, 0 });
        selfNumericUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
        selfNumericUpDown.Name = "selfNumericUpDown";
        selfNumericUpDown.Size = new Size(82, 26);
        selfNumericUpDown.TabIndex = 26;
        selfNumericUpDown.Value = new decimal(new int[] { 1, 0, 0, 0 });
        // 
        // renameCheckBox
        // 
        renameCheckBox.AutoSize = true;
        renameCheckBox.Location = new Point(19, 127);
        renameCheckBox.Name = "renameCheckBox";
        renameCheckBox.Size = new Size(77, 24);
        renameCheckBox.TabIndex = 3;
        renameCheckBox.Text = "Rename";
        renameCheckBox.UseVisualStyleBackColor = true;
        // 
        // lastMessageCheckBox
        // 
        lastMessageCheckBox.AutoSize = true;
        lastMessageCheckBox.Location = new Point(19, 97);
        lastMessageCheckBox.Name = "lastMessageCheckBox";
        lastMessageCheckBox.Size = new Size(115, 24);
        lastMessageCheckBox.TabIndex = 2;
        lastMessageCheckBox.Text = "Last Message";
        lastMessageCheckBox.UseVisualStyleBackColor = true;
        // 
        // autoResponderCheckBox
        // 
        autoResponderCheckBox.AutoSize = true;
        autoResponderCheckBox.Location = new Point(19, 67);
        autoResponderCheckBox.Name = "autoResponderCheckBox";
        autoResponderCheckBox.Size = new Size(131, 24);
        autoResponderCheckBox.TabIndex = 1;
        autoResponderCheckBox.Text = "Auto Responder";
        autoResponderCheckBox.UseVisualStyleBackColor = true;
        // 
        // enabledCheckBox
        // 
        enabledCheckBox.AutoSize = true;
        enabledCheckBox.Location = new Point(19, 37);
        enabledCheckBox.Name = "enabledCheckBox";
        enabledCheckBox.Size = new Size(88, 24);
        enabledCheckBox.TabIndex = 0;
        enabledCheckBox.Text = "Enabled";
        enabledCheckBox.UseVisualStyleBackColor = true;
        // 
        // audioGroupBox
        // 
        audioGroupBox.Controls.Add(queueSkipButton);
        audioGroupBox.Controls.Add(devicesButton);
        audioGroupBox.Controls.Add(tutorialCheckBox);
        audioGroupBox.Controls.Add(audioPathGroupBox);
        audioGroupBox.Location = new Point(12, 12);
        audioGroupBox.Name = "audioGroupBox";
        audioGroupBox.Size = new Size(1086, 146);
        audioGroupBox.TabIndex = 61;
        audioGroupBox.TabStop = false;
        audioGroupBox.Text = "Audio Settings";
        // 
        // queueSkipButton
        // 
        queueSkipButton.Location = new Point(829, 25);
        queueSkipButton.Name = "queueSkipButton";
        queueSkipButton.Size = new Size(122, 48);
        queueSkipButton.TabIndex = 61;
        queueSkipButton.Text = "Queue Skip";
        queueSkipButton.UseVisualStyleBackColor = true;
        // 
        // devicesButton
        // 
        devicesButton.Location = new Point(957, 25);
        devicesButton.Name = "devicesButton";
        devicesButton.Size = new Size(123, 48);
        devicesButton.TabIndex = 60;
        devicesButton.Text = "Devices...";
        devicesButton.UseVisualStyleBackColor = true;
        // 
        // tutorialCheckBox
        // 
        tutorialCheckBox.AutoSize = true;
        tutorialCheckBox.Location = new Point(6, 38);
        tutorialCheckBox.Name = "tutorialCheckBox";
        tutorialCheckBox.Size = new Size(94, 24);
        tutorialCheckBox.TabIndex = 59;
        tutorialCheckBox.Text = "Tutorial";
        tutorialCheckBox.UseVisualStyleBackColor = true;
        // 
        // audioPathGroupBox
        // 
        audioPathGroupBox.Controls.Add(audioPathTextBox);
        audioPathGroupBox.Controls.Add(audioChsTextBox);
        audioPathGroupBox.Controls.Add(audioChsLabel);
        audioPathGroupBox.Controls.Add(audioStreamTextBox);
        audioPathGroupBox.Controls.Add(audioStreamLabel);
        audioPathGroupBox.Controls.Add(audioMsgTextBox);
        audioPathGroupBox.Controls.Add(audioMsgLabel);
        audioPathGroupBox.Controls.Add(audioPathLabel);
        audioPathGroupBox.Location = new Point(6, 79);
        audioPathGroupBox.Name = "audioPathGroupBox";
        audioPathGroupBox.Size = new Size(1074, 60);
        audioPathGroupBox.TabIndex = 58;
        audioPathGroupBox.TabStop = false;
        audioPathGroupBox.Text = "Settings";
        // 
        // audioPathTextBox
        // 
        audioPathTextBox.Location = new Point(75, 24);
        audioPathTextBox.Name = "audioPathTextBox";
        audioPathTextBox.ReadOnly = true;
        audioPathTextBox.Size = new Size(650, 26);
        audioPathTextBox.TabIndex = 22;
        // 
        // audioChsTextBox
        // 
        audioChsTextBox.Location = new Point(889, 24);
        audioChsTextBox.Name = "audioChsTextBox";
        audioChsTextBox.ReadOnly = true;
        audioChsTextBox.Size = new Size(52, 26);
        audioChsTextBox.TabIndex = 17;
        audioChsTextBox.Text = "---";
        // 
        // audioChsLabel
        // 
        audioChsLabel.AutoSize = true;
        audioChsLabel.Location = new Point(839, 27);
        audioChsLabel.Name = "audioChsLabel";
        audioChsLabel.Size = new Size(44, 20);
        audioChsLabel.TabIndex = 16;
        audioChsLabel.Text = "CHS:";
        // 
        // audioStreamTextBox
        // 
        audioStreamTextBox.Location = new Point(1016, 24);
        audioStreamTextBox.Name = "audioStreamTextBox";
        audioStreamTextBox.ReadOnly = true;
        audioStreamTextBox.Size = new Size(52, 26);
        audioStreamTextBox.TabIndex = 15;
        audioStreamTextBox.Text = "---";
        // 
        // audioStreamLabel
        // 
        audioStreamLabel.AutoSize = true;
        audioStreamLabel.Location = new Point(947, 27);
        audioStreamLabel.Name = "audioStreamLabel";
        audioStreamLabel.Size = new Size(63, 20);
        audioStreamLabel.TabIndex = 14;
        audioStreamLabel.Text = "Stream";
        // 
        // audioMsgTextBox
        // 
        audioMsgTextBox.Location = new Point(781, 24);
        audioMsgTextBox.Name = "audioMsgTextBox";
        audioMsgTextBox.ReadOnly = true;
        audioMsgTextBox.Size = new Size(52, 26);
        audioMsgTextBox.TabIndex = 13;
        audioMsgTextBox.Text = "---";
        // 
        // audioMsgLabel
        // 
        audioMsgLabel.AutoSize = true;
        audioMsgLabel.Location = new Point(731, 26);
        audioMsgLabel.Name = "audioMsgLabel";
        audioMsgLabel.Size = new Size(44, 20);
        audioMsgLabel.TabIndex = 12;
        audioMsgLabel.Text = "MSG:";
        // 
        // audioPathLabel
        // 
        audioPathLabel.AutoSize = true;
        audioPathLabel.Location = new Point(20, 27);
        audioPathLabel.Name = "audioPathLabel";
        audioPathLabel.Size = new Size(49, 20);
        audioPathLabel.TabIndex = 11;
        audioPathLabel.Text = "Path:";
        // 
        // nameChangerGroupBox
        // 
        nameChangerGroupBox.Controls.Add(messagesListView);
        nameChangerGroupBox.Controls.Add(namePathGroupBox);
        nameChangerGroupBox.Controls.Add(usersListBox);
        nameChangerGroupBox.Controls.Add(connectionGroupBox);
        nameChangerGroupBox.Location = new Point(12, 164);
        nameChangerGroupBox.Name = "nameChangerGroupBox";
        nameChangerGroupBox.Size = new Size(1086, 482);
        nameChangerGroupBox.TabIndex = 60;
        nameChangerGroupBox.TabStop = false;
        nameChangerGroupBox.Text = "Name Changer";
        // 
        // namePathGroupBox
        // 
        namePathGroupBox.Controls.Add(namePathTextBox);
        namePathGroupBox.Controls.Add(nameChsTextBox);
        namePathGroupBox.Controls.Add(nameChsLabel);
        namePathGroupBox.Controls.Add(nameStreamTextBox);
        namePathGroupBox.Controls.Add(nameStreamLabel);
        namePathGroupBox.Controls.Add(namePubTextBox);
        namePathGroupBox.Controls.Add(namePubLabel);
        namePathGroupBox.Controls.Add(namePathLabel);
        namePathGroupBox.Location = new Point(6, 416);
        namePathGroupBox.Name = "namePathGroupBox";
        namePathGroupBox.Size = new Size(1074, 60);
        namePathGroupBox.TabIndex = 59;
        namePathGroupBox.TabStop = false;
        namePathGroupBox.Text = "Settings";
        // 
        // namePathTextBox
        // 
        namePathTextBox.Location = new Point(75, 24);
        namePathTextBox.Name = "namePathTextBox";
        namePathTextBox.ReadOnly = true;
        namePathTextBox.Size = new Size(650, 26);
        namePathTextBox.TabIndex = 22;
        // 
        // nameChsTextBox
        // 
        nameChsTextBox.Location = new Point(889, 24);
        nameChsTextBox.Name = "nameChsTextBox";
        nameChsTextBox.ReadOnly = true;
        nameChsTextBox.Size = new Size(52, 26);
        nameChsTextBox.TabIndex = 17;
        nameChsTextBox.Text = "---";
        // 
        // nameChsLabel
        // 
        nameChsLabel.AutoSize = true;
        nameChsLabel.Location = new Point(839, 27);
        nameChsLabel.Name = "nameChsLabel";
        nameChsLabel.Size = new Size(44, 20);
        nameChsLabel.TabIndex = 16;
        nameChsLabel.Text = "CHS:";
        // 
        // nameStreamTextBox
        // 
        nameStreamTextBox.Location = new Point(1016, 24);
        nameStreamTextBox.Name = "nameStreamTextBox";
        nameStreamTextBox.ReadOnly = true;
        nameStreamTextBox.Size = new Size(52, 26);
        nameStreamTextBox.TabIndex = 15;
        nameStreamTextBox.Text = "---";
        // 
        // nameStreamLabel
        // 
        nameStreamLabel.AutoSize = true;
        nameStreamLabel.Location = new Point(947, 27);
        nameStreamLabel.Name = "nameStreamLabel";
        nameStreamLabel.Size = new Size(63, 20);
        nameStreamLabel.TabIndex = 14;
        nameStreamLabel.Text = "Stream";
        // 
        // namePubTextBox
        // 
        namePubTextBox.Location = new Point(781, 24);
        namePubTextBox.Name = "namePubTextBox";
        namePubTextBox.ReadOnly = true;
        namePubTextBox.Size = new Size(52, 26);
        namePubTextBox.TabIndex = 13;
        namePubTextBox.Text = "---";
        // 
        // namePubLabel
        // 
        namePubLabel.AutoSize = true;
        namePubLabel.Location = new Point(731, 26);
        namePubLabel.Name = "namePubLabel";
        namePubLabel.Size = new Size(44, 20);
        namePubLabel.TabIndex = 12;
        namePubLabel.Text = "PUB:";
        // 
        // namePathLabel
        // 
        namePathLabel.AutoSize = true;
        namePathLabel.Location = new Point(20, 27);
        namePathLabel.Name = "namePathLabel";
        namePathLabel.Size = new Size(49, 20);
        namePathLabel.TabIndex = 11;
        namePathLabel.Text = "Path:";
        // 
        // usersListBox
        // 
        usersListBox.FormattingEnabled = true;
        usersListBox.ItemHeight = 20;
        usersListBox.Location = new Point(6, 25);
        usersListBox.Name = "usersListBox";
        usersListBox.Size = new Size(378, 384);
        usersListBox.TabIndex = 60;
        // 
        // connectionGroupBox
        // 
        connectionGroupBox.Controls.Add(verifyButton);
        connectionGroupBox.Controls.Add(startButton);
        connectionGroupBox.Controls.Add(stopButton);
        connectionGroupBox.Controls.Add(accountTextBox);
        connectionGroupBox.Controls.Add(accountLabel);
        connectionGroupBox.Controls.Add(portTextBox);
        connectionGroupBox.Controls.Add(portLabel);
        connectionGroupBox.Location = new Point(390, 261);
        connectionGroupBox.Name = "connectionGroupBox";
        connectionGroupBox.Size = new Size(690, 142);
        connectionGroupBox.TabIndex = 57;
        connectionGroupBox.TabStop = false;
        connectionGroupBox.Text = "Connection Settings";
        // 
        // verifyButton
        // 
        verifyButton.Enabled = false;
        verifyButton.Location = new Point(474, 89);
        verifyButton.Name = "verifyButton";
        verifyButton.Size = new Size(102, 47);
        verifyButton.TabIndex = 6;
        verifyButton.Text = "VERIFY";
        verifyButton.UseVisualStyleBackColor = true;
        // 
        // startButton
        // 
        startButton.Enabled = false;
        startButton.Location = new Point(366, 89);
        startButton.Name = "startButton";
        startButton.Size = new Size(102, 47);
        startButton.TabIndex = 5;
        startButton.Text = "START";
        startButton.UseVisualStyleBackColor = true;
        // 
        // stopButton
        // 
        stopButton.Enabled = false;
        stopButton.Location = new Point(582, 89);
        stopButton.Name = "stopButton";
        stopButton.Size = new Size(102, 47);
        stopButton.TabIndex = 4;
        stopButton.Text = "STOP";
        stopButton.UseVisualStyleBackColor = true;
        // 
        // accountTextBox
        // 
        accountTextBox.Location = new Point(87, 57);
        accountTextBox.Name = "accountTextBox";
        accountTextBox.Size = new Size(596, 26);
        accountTextBox.TabIndex = 3;
        // 
        // accountLabel
        // 
        accountLabel.AutoSize = true;
        accountLabel.Location = new Point(7, 60);
        accountLabel.Name = "accountLabel";
        accountLabel.Size = new Size(74, 20);
        accountLabel.TabIndex = 2;
        accountLabel.Text = "Account:";
        // 
        // portTextBox
        // 
        portTextBox.Location = new Point(87, 25);
        portTextBox.Name = "portTextBox";
        portTextBox.Size = new Size(70, 26);
        portTextBox.TabIndex = 1;
        portTextBox.Text = "3000";
        // 
        // portLabel
        // 
        portLabel.AutoSize = true;
        portLabel.Location = new Point(22, 28);
        portLabel.Name = "portLabel";
        portLabel.Size = new Size(59, 20);
        portLabel.TabIndex = 0;
        portLabel.Text = "Port ID:";
        // 
        // messagesListView
        // 
        messagesListView.Columns.AddRange(new ColumnHeader[] { usernameColumnHeader, messageColumnHeader });
        messagesListView.FullRowSelect = true;
        messagesListView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
        messagesListView.HideSelection = false;
        messagesListView.Location = new Point(390, 25);
        messagesListView.MultiSelect = false;
        messagesListView.Name = "messagesListView";
        messagesListView.Size = new Size(689, 230);
        messagesListView.TabIndex = 56;
        messagesListView.UseCompatibleStateImageBehavior = false;
        messagesListView.View = View.Details;
        // 
        // usernameColumnHeader
        // 
        usernameColumnHeader.Text = "Username";
        usernameColumnHeader.Width = 80;
        // 
        // messageColumnHeader
        // 
        messageColumnHeader.Text = "Message";
        messageColumnHeader.Width = 500;
        // 
        // SettingsForm
        // 
        AutoScaleDimensions = new SizeF(9F, 20F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(1439, 664);
        Controls.Add(audioGroupBox);
        Controls.Add(exclusionsGroupBox);
        Controls.Add(nameChangerGroupBox);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "SettingsForm";
        ShowIcon = false;
        ShowInTaskbar = false;
        Text = "Settings";
        ((ISupportInitialize)selfNumericUpDown).EndInit();
        ((ISupportInitialize)botNameNumericUpDown).EndInit();
        ((ISupportInitialize)chatterNumericUpDown).EndInit();
        exclusionsGroupBox.ResumeLayout(false);
        exclusionsGroupBox.PerformLayout();
        audioGroupBox.ResumeLayout(false);
        audioGroupBox.PerformLayout();
        audioPathGroupBox.ResumeLayout(false);
        audioPathGroupBox.PerformLayout();
        nameChangerGroupBox.ResumeLayout(false);
        namePathGroupBox.ResumeLayout(false);
        namePathGroupBox.PerformLayout();
        connectionGroupBox.ResumeLayout(false);
        connectionGroupBox.PerformLayout();
        ResumeLayout(false);
    }

    IContainer components;
    GroupBox exclusionsGroupBox;
    NumericUpDown selfNumericUpDown;
    CheckBox readMessagesCheckBox;
    /// <summary>
    /// Starts as "---", the same text as the read-only MSG, PUB, CHS and Stream boxes.
    /// </summary>
    TextBox exclusionTextBox;
    Label exclusionTextLabel;
    CheckBox optionCheckBox;
    Label chatterValueLabel;
    CheckBox chatterCheckBox;
    Label botNameLabel;
    CheckBox commandCheckBox;
    Label selfLabel;
    CheckBox renameCheckBox;
    CheckBox lastMessageCheckBox;
    CheckBox autoResponderCheckBox;
    CheckBox enabledCheckBox;
    GroupBox audioGroupBox;
    Button queueSkipButton;
    Button devicesButton;
    CheckBox tutorialCheckBox;
    GroupBox audioPathGroupBox;
    TextBox audioPathTextBox;
    TextBox audioChsTextBox;
    Label audioChsLabel;
    TextBox audioStreamTextBox;
    Label audioStreamLabel;
    TextBox audioMsgTextBox;
    Label audioMsgLabel;
    Label audioPathLabel;
    GroupBox nameChangerGroupBox;
    GroupBox namePathGroupBox;
    TextBox namePathTextBox;
    TextBox nameChsTextBox;
    Label nameChsLabel;
    TextBox nameStreamTextBox;
    Label nameStreamLabel;
    TextBox namePubTextBox;
    Label namePubLabel;
    Label namePathLabel;
    ListBox usersListBox;
    GroupBox connectionGroupBox;
    /// <summary>
    /// Verify, start and stop all begin disabled.
    /// </summary>
    Button verifyButton;
    Button startButton;
    Button stopButton;
    TextBox accountTextBox;
    Label accountLabel;
    /// <summary>
    /// Starts as the text "3000"; a TextBox, so nothing here limits input to digits.
    /// </summary>
    TextBox portTextBox;
    Label portLabel;
    ListView messagesListView;
    ColumnHeader usernameColumnHeader;
    ColumnHeader messageColumnHeader;
    NumericUpDown chatterNumericUpDown;
    NumericUpDown botNameNumericUpDown;
}
