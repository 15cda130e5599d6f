/*
 * Adds a "Rozlicz czas pracy" action for trade documents: the worker is registered through the
 * assembly attribute, the platform fills both context properties, and the action passes the
 * document to FunkcjaRozliczPrace.RozliczPrace. The action is shown only for buffered documents
 * whose definition symbol is "ROZ".
 */
using System;
using Soneta.Zadania;
using Soneta.Business;
using Soneta.Business.UI;
using Soneta.Types;

[assembly: Worker(typeof(talsaDex.FunkcjaTworzRozliczenieDok), typeof(Soneta.Handel.DokumentHandlowy))]
namespace talsaDex
{
    public class FunkcjaTworzRozliczenieDok
    {
        [Context]
        public Context Context
        {
            get { return cx; }
            set { cx = value; }
        }
        Soneta.Handel.DokumentHandlowy dokument;

        [Context]
        public Soneta.Handel.DokumentHandlowy Dokument
        {
            get { return dokument; }
            set { dokument = value; }
        }
        Soneta.Business.Context cx; 
        [Action("Rozlicz czas pracy", Priority = 1000,
            Description = "Rozlicza czas pracy", Target = ActionTarget.ToolbarWithText | ActionTarget.Menu, Mode = ActionMode.Progress, Icon = ActionIcon.Accept)]
        public void Funkcja()
        {
            // The second argument is passed as null.
            talsaDex.FunkcjaRozliczPrace.RozliczPrace(Dokument,null);
        }
        public static bool IsVisibleFunkcja(Soneta.Handel.DokumentHandlowy Dokument)
        {
            return Dokument.Bufor && Dokument.Definicja.Symbol == "ROZ";
        }

        public static bool IsEnabledFunkcja(Soneta.Handel.DokumentHandlowy dokument)
        {
            // The cast to object makes this a plain reference check, so any overloaded == on the
            // feature value is not used. The action is enabled only while the document has no
            // lines.
            return (object)dokument.Features["DokPozycjaBudżetu"] != null
                && dokument.Pozycje.Count==0;
        }
    }
}
