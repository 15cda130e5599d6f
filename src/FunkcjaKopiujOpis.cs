/*
 * Copies the description of a sales invoice's parent document, linked by the
 * OdbiórZObsłudzeLogistyczną relation, onto the invoice. The action is shown only for sales
 * invoices still in the buffer.
 */
using System;
using Soneta.Handel;
using Soneta.Business;
using Soneta.Types;
using Soneta.Core;
using Soneta.Business.Db;
using Soneta.CRM;

[assembly: Worker(typeof(talsaDex.FunkcjaKopiujOpis), typeof(DokumentHandlowy))]
namespace talsaDex
{
    public class FunkcjaKopiujOpis
    {
        Context cx;
        [Context]
        public Context Context
        {
            get { return cx; }
            set { cx = value; }
        }

        DokumentHandlowy dokument;
        [Context]
        public DokumentHandlowy Dokument
        {
            get { return dokument; }
            set { dokument = value; }
        }
        [Action("Kopiuj Opis", Description = "Kopiuje opis z Protokołu na fakturę", Priority = 1000,
        Icon = ActionIcon.Ok, Mode = ActionMode.ReadOnlySession | ActionMode.SingleSession,
        Target = ActionTarget.ToolbarWithText)]
        public void Funkcja()
        {
            // Nadrzędne with this relation type gives the linked parent document or null; when
            // there is none, the invoice is left untouched.
            var doc = dokument.Nadrzędne[TypRelacjiHandlowej.OdbiórZObsłudzeLogistyczną];

            if (doc != null)
            {
                using (ITransaction t = Dokument.Session.Logout(true))
                {
                    // The invoice's Opis is replaced by the parent's, not appended to.
                    dokument.Opis = doc.Opis;
                    t.CommitUI();
                }
            }
        }
        public bool IsVisibleFunkcja(DokumentHandlowy dok)
        {
            return dok.Kategoria == KategoriaHandlowa.FakturaSprzedaży && dok.Bufor;
        }

    }
}
