// Stands in for the maker's Pds.Crypto library (availability check of timestamp servers), which no
// registry serves. Written from its callers in calraTia (PdfUtility.cs, PdfSigner.cs).
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;

namespace Pds.Crypto
{
    /// <summary>
    /// Zkouší na pozadí dostupnost serverů časových razítek (HTTP GET) a řekne, který z nich
    /// v pořadí přidání je první dostupný.
    /// </summary>
    public class HttpServerAvailabilityTester
    {
        private readonly List<string[]> _Profiles = new List<string[]>();
        private readonly List<HttpStatusCode> _AcceptedCodes = new List<HttpStatusCode>();
        // null: zkouška běží, jinak její výsledek; zámek i signál pro Finish
        private bool?[] _Results = new bool?[0];

        /// <summary>Přidá profil (URL, přihlášení); x volající předávají vždy null.</summary>
        public void AddTSServerProfile(string url, string login, string password, string x)
        {
            _Profiles.Add(new[] { url, login, password });
        }

        /// <summary>Kód odpovědi, který kromě 2xx znamená, že server je dostupný.</summary>
        public void AddAcceptedHttpCode(HttpStatusCode code)
        {
            _AcceptedCodes.Add(code);
        }

        public void Start()
        {
            _Results = new bool?[_Profiles.Count];
            for (int i = 0; i < _Profiles.Count; i++)
            {
                int index = i;
                new Thread(() => Probe(index)) { IsBackground = true }.Start();
            }
        }

        private void Probe(int index)
        {
            bool reachable;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(_Profiles[index][0]);
                request.Method = "GET";
                if (!string.IsNullOrEmpty(_Profiles[index][1]))
                {
                    request.Headers[HttpRequestHeader.Authorization] = "Basic " +
                        Convert.ToBase64String(Encoding.UTF8.GetBytes(_Profiles[index][1] + ":" + _Profiles[index][2]));
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    reachable = IsAccepted(response.StatusCode);
                }
            }
            catch (WebException e) when (e.Response is HttpWebResponse)
            {
                reachable = IsAccepted(((HttpWebResponse)e.Response).StatusCode);
                e.Response.Close();
            }
            catch (Exception)
            {
                reachable = false;
            }
            lock (_Results)
            {
                _Results[index] = reachable;
                Monitor.PulseAll(_Results);
            }
        }

        private bool IsAccepted(HttpStatusCode code)
        {
            return ((int)code >= 200 && (int)code < 300) || _AcceptedCodes.Contains(code);
        }

        /// <summary>
        /// Čeká nejvýš timeoutMs; index je první dostupný profil v pořadí přidání, -1 když žádný.
        /// Vrací hned, jakmile je o pořadí rozhodnuto (dostupný profil a všechny před ním nedostupné).
        /// </summary>
        public void Finish(int timeoutMs, out int index)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            lock (_Results)
            {
                while (true)
                {
                    bool pending = false;
                    index = -1;
                    for (int i = 0; i < _Results.Length; i++)
                    {
                        if (_Results[i] == true)
                        {
                            index = i;
                            break;
                        }
                        if (_Results[i] == null) pending = true;
                    }
                    TimeSpan left = end - DateTime.Now;
                    // pending jen před nalezeným: bez něj je rozhodnuto; po vypršení platí první
                    // dostupný z těch, které už odpověděly.
                    if (!pending || left <= TimeSpan.Zero) return;
                    Monitor.Wait(_Results, left);
                }
            }
        }
    }
}
