using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Agilent.Infiniium.AppFW.Remote
{
    /// <summary>
    /// Serializable class that contains options for
    /// calling <see cref="IRemoteAte.SaveEmailReport(EmailInfo)" />.
    /// <para />
    /// Updated (V3.24): Use the object returned for
    /// <see cref="IRemoteAte.EmailOptions"/> with an instance
    /// of the .NET IRemoteAte interface instead of calling ARSL
    /// commands.
    /// </summary>
    [Serializable]
    public class EmailInfo
    {
        private string mServer = string.Empty;
        private string mFrom = string.Empty;
        private string mTo = string.Empty;
        private string mSubject = string.Empty;
        private string mBody = string.Empty;

        public EmailInfo()
        {
        }

        public EmailInfo( EmailInfo rhs )
        {
            Server = rhs.Server;
            From = rhs.From;
            To = rhs.To;
            Subject = rhs.Subject;
            Body = rhs.Body;
        }

        /// <summary>
        /// Specifies the SMTP server to use.
        /// </summary>
        public string Server
        {
            get { return mServer; }
            set { mServer = value; }
        }

        /// <summary>
        /// Specifies the sender's email address.
        /// </summary>
        public string From
        {
            get { return mFrom; }
            set { mFrom = value; }
        }

        /// <summary>
        /// Specifies the recipient's email address.
        /// </summary>
        public string To
        {
            get { return mTo; }
            set { mTo = value; }
        }

        /// <summary>
        /// Specifies the email subject.
        /// </summary>
        [Browsable( false )]
        public string Subject
        {
            get { return mSubject; }
            set { mSubject = value; }
        }

        /// <summary>
        /// Specifies the email body.
        /// </summary>
        [Browsable( false )]
        public string Body
        {
            get { return mBody; }
            set { mBody = value; }
        }

        /// <summary>
        /// This method can be called to check that the email options are valid before
        /// attempting to SaveReport via email method.
        /// </summary>
        [Browsable( false )]
        public void Validate()
        {
            System.Net.Mail.MailMessage message = new System.Net.Mail.MailMessage();
            message.From = new System.Net.Mail.MailAddress( From );
            message.To.Add( To );
            message.Subject = string.Empty;
            message.Body = string.Empty;
            System.Net.Mail.SmtpClient smtpClient = new System.Net.Mail.SmtpClient( Server );
        }

        [Browsable( false )]
        public static EmailInfo Parse(string definition)
        {
            EmailInfo eo = new EmailInfo();
            RemoteAteUtilities.ParseAndSetProperties( definition, eo );
            return eo;
        }

        public override string ToString()
        {
            string retStr = string.Empty;

            retStr += "To=" + To;
            retStr += ";From=" + From;
            retStr += ";Server=" + Server;

            return retStr;
        }

        [Browsable( false )]
        public static List<List<string>> ArslFormatExamples
        {
            get
            {
                var retList = new List<List<string>>();
                var exList = new List<string>();
                exList.Add( "To = <address>;From = <address>;Server = <server>" );
                retList.Add( exList );

                return retList;
            }
        }

        [Browsable( false )]
        public static List<List<string>> CSharpFormatExamples
        {
            get
            {
                var retList = new List<List<string>>();
                var exList = new List<string>();
                exList.Add( "EmailInfo obj" );
                exList.Add( "obj.To = <address>" );
                exList.Add( "obj.From = <address>" );
                exList.Add( "obj.Server = <server>" );
                retList.Add( exList );

                return retList;
            }
        }
    }
}
