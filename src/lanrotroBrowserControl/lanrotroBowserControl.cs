using System.IO;
using System.Net;
using System.Windows.Forms;

namespace lanrotroBrowserControl
{
    //Charge les pages de Xbox Live en gardant les cookies, et affiche la derniere page chargee
    public class lanrotroBowserControl : UserControl
    {
        private TextBox view;
        private CookieContainer cookies = new CookieContainer();

        public lanrotroBowserControl()
        {
            view = new TextBox();
            view.Dock = DockStyle.Fill;
            view.Multiline = true;
            view.ReadOnly = true;
            view.ScrollBars = ScrollBars.Both;
            this.Controls.Add(view);
        }

        private delegate void showDelegate(string html);

        private void show(string html)
        {
            if (view.InvokeRequired)
                view.Invoke(new showDelegate(show), new object[] { html });
            else
                view.Text = html;
        }

        //Charge la page et renvoie son HTML, "" si elle n'a pas pu etre chargee
        public string navigate(string url)
        {
            string html = "";
            if (url != "about:blank")
            {
                try
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                    request.CookieContainer = cookies;
                    using (WebResponse response = request.GetResponse())
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                        html = reader.ReadToEnd();
                }
                catch (WebException)
                {
                }
            }
            show(html);
            return html;
        }

        public string getWebPageAchievement(string url)
        {
            return navigate(url);
        }

        //Renvoie "ERROR" si la page d'activite n'a pas pu etre chargee
        public string getWebPageActivity(string url, string gamertag)
        {
            string html = navigate(url);
            return html == "" ? "ERROR" : html;
        }
    }
}
