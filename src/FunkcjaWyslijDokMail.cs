/*
 * Adds two actions to an email message: one prints the trade document found in the context to PDF
 * with an ASPX template and attaches it to the email, and the other copies attachments from that
 * document's linked task onto the email. Both actions find the document through the
 * DokumentHandlowy property. That property reads either the single document opened from a form or
 * the documents selected in a list view. The framework fills the Context and Email properties
 * through their [Context] attributes before any action runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using Soneta.Business;
using Soneta.Business.Db;
using Soneta.Business.UI;
using Soneta.CRM;
using Soneta.Handel;
using Soneta.Zadania;

[assembly: Worker(typeof(talsaDex.FunkcjaWyslijDokMail), typeof(WiadomoscEmail))]
namespace talsaDex
{
    public class FunkcjaWyslijDokMail
    {
        private Context cx;
        private WiadomoscEmail email;

        [Context]
        public Context Context
        {
            get { return cx; }
            set { cx = value; }
        }

       [Context]
        public WiadomoscEmail Email
        {
            get { return email; }
            set { email = value; }
        }

        /// <summary>
        /// Returns the document from the context, or null if there is none. The array branch is
        /// checked second, so when both a single document and a selection are present, the first
        /// selected document is used.
        /// </summary>
        public DokumentHandlowy DokumentHandlowy
        {
            get
            {
                DokumentHandlowy dok = null;
                // Tryb z Menu akcji na karcie dokumentu
                if (Context.Contains(typeof(DokumentHandlowy)))
                {
                    dok = (DokumentHandlowy)Context[typeof(DokumentHandlowy)];
                }
                // Tryb z Menu akcji na widoku dokumentów
                if (Context.Contains(typeof(DokumentHandlowy[])))
                {
                    dok = ((DokumentHandlowy[]) Context[typeof(DokumentHandlowy[])])[0];
                }
                return dok;
            }
        }

        [Action("Załącz Fakturę",
            Mode = ActionMode.SingleSession,
            Icon = ActionIcon.Accept,
            Target = ActionTarget.ToolbarWithText)]
        public ReportResult DodajZalacznik()
        {
            // A null document makes the action return null, so no report is produced and the email
            // is left unchanged.
            var dok = DokumentHandlowy;
            if (dok != null)
            {
                // The subject is set and committed in its own transaction before the report is
                // built, so the attachment is added later in a separate transaction inside the
                // output handler.
                using (ITransaction t = email.Session.Logout(true))
                {
                    Email.Temat = "Faktura " + dok.NumerPelnyZapisany;
                    t.CommitUI();
                }
                // Print dokumentu sprzedaży Aspx
                var filename = "aspx/Handel/Sprzedaz.aspx";
                // The parameters are added only when absent, so any print parameters already in
                // the context are kept.
                if (!cx.Contains(typeof(ParametryWydrukuDokumentu)))
                {
                    cx.Set(new ParametryWydrukuDokumentu(cx)); // potrzebne, bo drukujemy w Aspx, który do prawidłowego działania tego potrzebuje
                }
                Trace.WriteLine("Wydruk dla bazy " + Context.Login.Database.Name.ToLower() + " filename: " + filename, "Załącz fakturę");
                return new ReportResult
                {
                    TemplateFileSource = AspxSource.File,
                    TemplateFileName = filename,
                    Format = ReportResultFormat.PDF,
                    DataType = typeof(DokumentHandlowy),
                    Context = cx,
                    OutputHandler = (Stream stream) =>
                    {
                        // Implementacja akcji
                        using (ITransaction t = Context.Session.Logout(true))
                        {
                            // The output handler receives the rendered PDF stream. It creates a
                            // file attachment on the email, adds it to the attachments table and
                            // then fills its name and content.
                            var a = new Attachment(Email, AttachmentType.File);
                            BusinessModule.GetInstance(Context.Session).Attachments.AddRow(a);
                            // Slashes in the document number are replaced so the name is usable as
                            // a file name, for example number FV/1/A gives FV_1_A.pdf.
                            a.Name = dok.NumerPelnyZapisany.Replace("/", "_") + ".pdf";
                            a.LoadFromStream(stream);
                            t.CommitUI();
                        }
                        return "Dodano załącznik";
                    }
                };
            }
            return null;
        }

        /// <summary>
        /// Returns true in the same two cases that DokumentHandlowy handles: a single document, or
        /// an array of documents. It reads the worker's Context property.
        /// </summary>
        public bool IsVisibleDodajZalacznik(Context cx)
        {
            // Metoda służąca sterowaniu widocznością akcji tak, by Akcja dostępna tylko na widoku dokumentów, lub widoku formatek DokumentHandlowy 
            return Context.Contains(typeof(DokumentHandlowy)) || Context.Contains(typeof(DokumentHandlowy[]));
        }

        [Action("Przenieś zał. z przyłącza",
            Mode = ActionMode.SingleSession,
            Icon = ActionIcon.Accept,
            Target = ActionTarget.ToolbarWithText)]
        public void PrzeniesZPrzylacza()
        {
            // The whole copy runs in one transaction that is committed once. It is committed even
            // when no document, task or attachment is found.
            using (ITransaction t = email.Session.Logout(true))
            {
                // Without a trade document in the context there is no work order to copy from.
                var zlecenie = (Zadanie)DokumentHandlowy?.Features["DokZlecenie"];
                if(zlecenie != null)
                {
                    if (!zlecenie.Attachments.IsEmpty)
                    {
                        var m = BusinessModule.GetInstance(DokumentHandlowy.Session);

                        // Each attachment of the task becomes a new file attachment on the email
                        // with the same name. Its content is copied through SaveToStream and
                        // LoadFromStream.
                        foreach (var p in zlecenie.Attachments)
                        {
                            Trace.WriteLine("Kopiuje załączniki: " + p.Name + "  z " + zlecenie + " do " + DokumentHandlowy);
                            var a = new Attachment(Email, AttachmentType.File);
                            m.Attachments.AddRow(a);
                            a.Name = p.Name;
                            a.LoadFromStream(p.SaveToStream());
                        }
                    }
                }
                t.CommitUI();
            }
          
        }
        
    }
}
