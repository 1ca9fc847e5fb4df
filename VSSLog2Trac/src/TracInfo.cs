/*
 * Holds the settings for one ticket update: the Trac base URL, the login credentials, the target
 * ticket number and a comment. VSSLog2Trac.AfterEvent fills it from the TRAC environment variable
 * and the check-in comment, and RegisterTicket reads it.
 */
namespace VSSLog2Trac
{
public class TracInfo
{
    public static readonly string SUBURL_LOGIN = "/login";
    public static readonly string SUBURL_TICKET = "/ticket/";


    private string _url;
    private string _userId;
    private string _password;
    private int _ticketNo;
    private string _comment;

    /// <summary>
    /// TracのURL
    /// </summary>
    public string URL
    {
        set { this._url = value; }
        get { return this._url; }
    }
    /// <summary>
    /// TracのURL。basic認証のID
    /// </summary>
    public string UserId
    {
        set { this._userId = value; }
        get { return this._userId; }
    }
    /// <summary>
    /// TracのURL。basic認証のパスワード
    /// </summary>
    public string Password
    {
        set { this._password = value; }
        get { return this._password; }
    }
    /// <summary>
    /// Trac起票のチケットNo
    /// </summary>
    public int TicketNo
    {
        set { this._ticketNo = value; }
        get { return this._ticketNo; }
    }
    /// <summary>
    /// VSSのチェックインコメント
    /// </summary>
    public string Comment
    {
        set { this._comment = value; }
        get { return this._comment; }
    }

}

}
