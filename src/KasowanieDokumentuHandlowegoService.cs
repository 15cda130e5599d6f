/*
 * Registered as the IKasowanieDokumentuHandlowego service, this code reacts when a whole trade
 * document or a single line is deleted by reopening the tasks that line had settled. KasujDokument
 * walks every line of the document and KasujPozycje handles one line. Both go through
 * OtworzPozycjeRoz, which reads the task IDs stored in the line's PracaIds and PremiaIds features
 * and sets each task's state through FunkcjaRozliczPrace.zmienStan. The after-deletion callbacks
 * are empty.
 */
using System.Diagnostics;
using Soneta.Business;
using Soneta.Handel;
using Soneta.CRM;
using Soneta.Zadania;


[assembly: Service(typeof(IKasowanieDokumentuHandlowego), typeof(talsaDex.KasowanieDokumentuHandlowegoService))]
namespace talsaDex
{
    class KasowanieDokumentuHandlowegoService: IKasowanieDokumentuHandlowego
    {
        #region IKasowanieDokumentuHandlowego Members

        public void KasujDokument(KasowanieDokumentuHandlowegoArgs args)
        {
            Trace.WriteLine("KasujDokument: " + args.Dokument, "KasowanieDokumentuHandlowegoService");
            foreach (PozycjaDokHandlowego poz in args.Dokument.Pozycje) {
                OtworzPozycjeRoz(poz);
            }
            
        }

        public void DokumentSkasowany(KasowanieDokumentuHandlowegoArgs args)
        {
        }

        public void KasujPozycje(KasowaniePozycjiDokumentuArgs args)
        {
            Trace.WriteLine("KasujPozycje: " + args.Pozycja, "KasowanieDokumentuHandlowegoService");
            OtworzPozycjeRoz(args.Pozycja);
            
        }
        /// <summary>
        /// Work-card IDs go back to Wprowadzona and bonus IDs to Zaakceptowany. A missing feature
        /// skips that group, and an ID that fails to parse, to resolve or to change state is
        /// skipped without stopping the rest.
        /// </summary>
        public static void OtworzPozycjeRoz(PozycjaDokHandlowego poz)
        {
            ZadaniaModule zm = ZadaniaModule.GetInstance(poz.Session);

            string[] pracaids = (string[])poz.Features["PracaIds"];
            if (pracaids != null)
            {
                foreach (string idstr in pracaids)
                {
                    try
                    {
                        int id = int.Parse(idstr);
                        FunkcjaRozliczPrace.zmienStan(zm.Zadania[id], "Wprowadzona");
                    }
                    catch { ;}

                }
            }
            string[] premiaids = (string[])poz.Features["PremiaIds"];
            if (premiaids != null)
            {
                foreach (string idstr in premiaids)
                {
                    try
                    {
                        int id = int.Parse(idstr);
                        FunkcjaRozliczPrace.zmienStan(zm.Zadania[id], "Zaakceptowany");
                    }
                    catch { ;}

                }
            }

        }


        public void PozycjaSkasowana(KasowaniePozycjiDokumentuArgs args)
        {            
        }

        #endregion
    }
}
