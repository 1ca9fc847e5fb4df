/*
 * Posts SourceSafe add, branch, check-in and rename events to a Trac ticket as a comment over
 * XML-RPC. Init attaches this object to the VSS application's event connection point, and the
 * finalizer detaches it with the saved cookie. Each forwarded event goes through AfterEvent, which
 * takes the URL and credentials from the TRAC environment variable and the ticket number from a
 * leading "#N" line, then hands the rest to RegisterTicket.
 */
using Microsoft.VisualStudio.SourceSafe.Interop;


using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;
using TracProxy;
using XmlRpcProxy;

namespace VSSLog2Trac
{

/// <summary>
/// VSS LOG -> Trac ticket update
/// 
/// vss checkin
///    tickeat description
///     | ----- no checkin comment -------
///    " #1\ndescription"
///         | ----- with checkin comment -------
///    otherwise
///    nothing
/// </summary>
[ComVisible(true)]
[Guid("E1916BD8-A8AA-47b7-A862-C1AF995E64EF")]
[ProgId("VSSLog2Trac")]

public class VSSLog2Trac : IVSSEventHandler, IVSSEvents
{
    private VSSApp vssApp;

    // Long lived COM event connection
    private IConnectionPoint vssEvents;
    private int cookie;


    //--------------------------------
    // Construct/Destruct
    //--------------------------------

    public VSSLog2Trac()
    {
    }

    /// <summary>
    /// This runs on the finalizer thread. If Init never ran, vssEvents is null, and that exception
    /// is swallowed like any Unadvise failure.
    /// </summary>
    ~VSSLog2Trac()
    {
        try {
            vssEvents.Unadvise(cookie);
        }
        catch (Exception) {}
    }

    public void RegisterTicket(string vssAction, string vssComment, TracInfo tracInfo, VSSItem vssItem)
    {

        string address = tracInfo.URL + TracInfo.SUBURL_LOGIN + "/xmlrpc";

        // 認証の設定
        NetworkCredential id = new NetworkCredential(tracInfo.UserId, tracInfo.Password);
        ITicket ip = new TicketProxy();
        ((IService)ip).Url = address;
        ((IService)ip).Credentials = id;
        ((IService)ip).Proxy = WebProxy.GetDefaultProxy();

        string spec = vssItem.Spec;
        string version = vssItem.VersionNumber + "";

        // コメントに作業履歴
        string comment = vssComment + Environment.NewLine + Environment.NewLine + vssAction + ":" + spec + ":" + version;


        // Update failures are shown and not rethrown, so the catch in AfterEvent only sees errors
        // raised earlier, such as reading vssItem.
        try
        {
            ip.Update(tracInfo.TicketNo, comment);
        }
        catch(Exception e)
        {
            MessageBox.Show(e.Message+e.StackTrace);
        }
    }
    //--------------------------------
    public void Init(VSSApp app)
    {
        vssApp = app;

        // Setup a VSS connection point to listen for
        // Source Safe events
        IConnectionPointContainer cpc = (IConnectionPointContainer)app;
        Guid IID_VSSEvents = typeof(IVSSEvents).GUID;
        cpc.FindConnectionPoint(ref IID_VSSEvents, out vssEvents);
        // This registers the object as the event sink, so no events arrive before this call. The
        // cookie must be kept for the Unadvise in the finalizer.
        vssEvents.Advise(this, out cookie);
    }

    public void AfterEvent(VSSItem vssItem, string vssAction, string vssComment)
    {
        // 環境変数を参照、VSSLogへ反映をするかを確認。
        string env = Environment.GetEnvironmentVariable("TRAC");
        // When TRAC is unset, events are dropped silently.
        if (env == null) return;
        string[] tracenv = env.Split(new Char[] { ';' });

        // The value must split into exactly three parts, URL;ID;password, so a password containing
        // ';' is rejected.
        if (tracenv == null || tracenv.Length != 3)
        {
            System.Windows.Forms.MessageBox.Show("TRAC環境変数の形式が不正です。\n TRAC = (TracURL);(ID);(パスワード)\n例 http://10.68.0.161/trac;tracuser;tracuser\nの形式で設定してください。");
            return ;
        }

        TracInfo ti = new TracInfo();
        ti.URL = "" + tracenv[0];
        ti.UserId = "" + tracenv[1];
        ti.Password = "" + tracenv[2];


        // 自動登録のルール
        // TracのIDは#Xとしてvssのコメント欄に記載する。
        string chNo = "";
        if(vssComment == null) vssComment = "";
        // The ticket line needs a leading '#' and a later newline. "#12\nfixed" gives chNo "12",
        // while a one-line "#12" leaves chNo empty.
        if (vssComment.Length > 0 && vssComment[0].Equals('#') && vssComment.IndexOf('\n') > -1)
        {
            chNo = vssComment.Substring(1, vssComment.IndexOf('\n') - 1);
        }

        int ticketNo = 0;
        if( int.TryParse(chNo, out ticketNo))
        {
            ti.TicketNo = ticketNo;
        } else
        {
            // A comment without a parsable ticket number is skipped without any message.
            return;
        }


        // vssコメント自身は、先頭行のTrac番号(#no)を除く。
        vssComment = vssComment.Substring(vssComment.IndexOf('\n') + 1);

        try {
            RegisterTicket(vssAction, vssComment, ti, vssItem);
        }
        catch (Exception e)
        {
            MessageBox.Show(e.Message+e.StackTrace);
        }
    }

    #region IVSSEvents Members

    public void AfterAdd(VSSItem vssItem, string localSpec, string comment)
    {
        AfterEvent(vssItem, "Add", comment);
    }

    public void AfterBranch(VSSItem vssItem, string comment)
    {
        AfterEvent(vssItem, "Branch", comment);
    }

    public void AfterCheckin(VSSItem vssItem, string localSpec, string comment)
    {
        AfterEvent(vssItem, "Checkin", comment);
    }

    public void AfterCheckout(VSSItem vssItem, string localSpec, string comment)
    {
    }

    public void AfterEvent(int eventNum, VSSItem vssItem, string str, object var)
    {
    }

    public void AfterRename(VSSItem vssItem, string oldName)
    {
        // The comment passed is "from=" plus the old name, which never starts with '#', so a
        // rename never reaches RegisterTicket.
        AfterEvent(vssItem, "Rename", "from=" + oldName);
    }

    public void AfterUndoCheckout(VSSItem vssItem, string localSpec)
    {
    }

    /// <summary>
    /// Returning true lets VSS carry on with the operation; every Before handler and BeginCommand
    /// do the same.
    /// </summary>
    public bool BeforeAdd(VSSItem vssItem, string localSpec, string comment)
    {
        return true;
    }

    public bool BeforeBranch(VSSItem vssItem, string comment)
    {
        return true;
    }

    public bool BeforeCheckin(VSSItem vssItem, string localSpec, string comment)
    {
        return true;
    }

    public bool BeforeCheckout(VSSItem vssItem, string localSpec, string comment)
    {
        return true;
    }

    public bool BeforeEvent(int eventNum, VSSItem vssItem, string str, object var)
    {
        return true;
    }

    public bool BeforeRename(VSSItem vssItem, string oldName)
    {
        return true;
    }

    public bool BeforeUndoCheckout(VSSItem vssItem, string localSpec)
    {
        return true;
    }

    public bool BeginCommand(int unused)
    {
        return true;
    }

    public void EndCommand(int unused)
    {
    }

    #endregion

}

}
