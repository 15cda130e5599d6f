/*
 * Reopens a single task by handing it and a state name to FunkcjaRozliczPrace.zmienStan. KP tasks
 * get "Wprowadzona" and PREMIA tasks get "Proponowany".
 */
using System;
using Soneta.Business;
using Soneta.Zadania;

[assembly: Worker(typeof(talsaDex.FunkcjaOtworzPrace), typeof(Zadanie))]
namespace talsaDex
{
    public class FunkcjaOtworzPrace
    {
        [Context]
        public Context Context
        {
            get { return cx; }
            set { cx = value; }
        }
        [Context]
        public Zadanie Zadanie
        {
            get { return zadanie; }
            set { zadanie = value; }
        }

        [Action(
    "Otwóz Pracę",
    Description = "Otwórz pracę",
    Priority = 1000,
    Icon = ActionIcon.Open,
    Mode = ActionMode.ReadOnlySession | ActionMode.Row,
    Target = ActionTarget.Row)]
        public void Funkcja()
        {
            // These are separate checks on the definition symbol. Tasks with any other definition
            // are left unchanged.
            if(zadanie.Definicja.Symbol == "KP")
            FunkcjaRozliczPrace.zmienStan(Zadanie, "Wprowadzona");

            if (zadanie.Definicja.Symbol == "PREMIA")
                FunkcjaRozliczPrace.zmienStan(Zadanie, "Proponowany");
        }

        private Context cx;
        private Zadanie zadanie;
    }
}
