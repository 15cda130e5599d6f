/*
 * Adds two lists to a project. Both lists scan every task with the definition symbol "PRZY" and
 * keep those whose KontraktAlvetix feature holds a project with this project's ID. Przylacza
 * returns those tasks. Umowy follows each match's own Projekt to its Umowa feature and collects
 * the distinct tasks found there.
 */
using Soneta.Business;
using Soneta.Zadania;
using System.Collections.Generic;


[assembly: Worker(typeof(talsaDex.ProjektPrzylaczaUmowyTalsaDexender), typeof(Projekt))]
namespace talsaDex
{
    /// <summary>
    /// Lists the connection orders (PRZY) whose KontraktAlvetix feature points to this project,
    /// and the contracts linked to them.
    /// </summary>
    class ProjektPrzylaczaUmowyTalsaDexender
    {
        [Context]
        public Projekt Projekt { get; set; }

        [Context]
        public Context Cx { get; set; }

        public IEnumerable<Zadanie> Przylacza
        {
            get
            {
                ZadaniaModule m = ZadaniaModule.GetInstance(Projekt);
                List<Zadanie> result = new List<Zadanie>();
                DefZadania defZlecenia = m.DefZadan.WgSymbolu["PRZY"];
                foreach (Zadanie z in m.Zadania.WgDefinicja[defZlecenia])
                {
                    // An exception while reading or casting a task's feature skips only that task,
                    // so one bad task does not empty the whole list.
                    try
                    {
                        if (z.Features["KontraktAlvetix"] != null && ((Projekt)z.Features["KontraktAlvetix"]).ID == Projekt.ID)
                        {
                            result.Add(z);
                        }
                    }
                    catch
                    {
                        continue;
                    }
                }
                return result;
            }
        }

        public IEnumerable<Zadanie> Umowy
        {
            get
            {
                ZadaniaModule m = ZadaniaModule.GetInstance(Projekt);
                List<Zadanie> result = new List<Zadanie>();
                DefZadania defZlecenia = m.DefZadan.WgSymbolu["PRZY"];
                foreach (Zadanie z in m.Zadania.WgDefinicja[defZlecenia])
                {
                    try
                    {
                        if (z.Features["KontraktAlvetix"] != null && ((Projekt)z.Features["KontraktAlvetix"]).ID == Projekt.ID)
                        {
                            // This uses the task's own Projekt, not the KontraktAlvetix project,
                            // to reach the Umowa feature.
                            if (z.Projekt != null && z.Projekt.Features["Umowa"] != null)
                            {
                                Zadanie u = (Zadanie)z.Projekt.Features["Umowa"];
                                // Several matching tasks can share one project and so one Umowa.
                                // The check keeps each Umowa once, in the order first found.
                                if (!result.Contains(u))
                                {
                                    result.Add(u);
                                }
                            }
                        }
                    }
                    catch
                    {
                        continue;
                    }
                }
                return result;
            }
        }


        public bool isVisible
        {
            get {
                // The value is constant, so anything bound to it is always shown.
                return true;
            }
        }
    }
}
