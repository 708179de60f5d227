// Stands in for the Windows browser control (WebBrowser, Internet Explorer through COM), whose Mono version needs a Gecko engine this host lacks: it shows the document's HTML as text.
using System.Windows.Forms;

public class WebBrowser : TextBox
{
	public WebBrowser()
	{
		Multiline = true;
		ReadOnly = true;
		ScrollBars = ScrollBars.Vertical;
	}

	public string DocumentText
	{
		get => Text;
		set => Text = value;
	}
}
