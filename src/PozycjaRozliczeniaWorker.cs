/*
 * Adds properties to a trade document line that describe the work cards it settles. The task IDs
 * stored in the line's PracaIds and PremiaIds features select those cards. KartyPracy builds the
 * view of the cards. Dni, IleDni and ZaDni each query that view again to derive sorted dates, a
 * day count and a printable list of days.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;
using Soneta.Zadania;
using Soneta.Handel;
using Soneta.Types;

[assembly: Worker(typeof(talsaDex.PozycjaRozliczeniaWorker), typeof(PozycjaDokHandlowego))]
namespace talsaDex
{
    public class PozycjaRozliczeniaWorker
    {
        [Context]
        public PozycjaDokHandlowego Pozycja { get; set; }

        public View KartyPracy
        {
            get
            {
                ZadaniaModule zm = ZadaniaModule.GetInstance(Pozycja.Session);
                String[] pracaIds = (String[])Pozycja.Features["PracaIds"];
                String[] premiaIds = (String[])Pozycja.Features["PremiaIds"];
                View view = zm.Zadania.CreateView();
                // IDs from both features are combined into one list, so the view holds both work
                // and bonus cards.
                view.Condition &= new FieldCondition.In("ID", pracaIds.Concat(premiaIds).ToArray());
                return view;
            }
        }

        public List<Date> Dni
        {
            get
            {
                List<Date> result = new List<Date>();
                // Each card contributes its DataOd. Duplicates are kept, and the list is sorted
                // afterwards.
                foreach (Zadanie z in KartyPracy)
                {
                    result.Add(z.DataOd);
                }
                result.Sort();
                return result;
            }
        }

        public Decimal IleDni
        {
            get
            {
                decimal dni = 0;
                // A line without goods counts as zero days. Goods with code PR.PRACA.DZIEN use the
                // line quantity as the day count and skip the cards.
                if (Pozycja.Towar == null) return dni;
                else if (Pozycja.Towar.Kod == "PR.PRACA.DZIEN")
                {
                    return (decimal)Pozycja.Ilosc.Value;
                } 

                foreach (Zadanie z in KartyPracy)
                {
                    String typ = (String)z.Features["ZadTypDnia"];
                    // Sick leave and vacation count as a full day. Other cards count half a day
                    // for up to 4 hours and a full day above that. For example, cards of 3 h, 8 h
                    // and urlop give 0.5 + 1 + 1 = 2.5.
                    if (typ == "chorobowe" || typ == "urlop")
                    {
                        dni += 1m;
                    }
                    else
                    {
                        Time godzin = (Time)z.Features["ZadIleGodzin"];
                        if (godzin.TotalHours <= 4)
                        {
                            dni += 0.5m;
                        }
                        else
                        {
                            dni += 1m;
                        }
                    }
                }
                return dni;
            }
        }

        public String ZaDni
        {
            get
            {
                // Lists the day of the month for each sorted date, separated by commas, for
                // example "Dni: 3, 5". With no cards the result is just "Dni: ".
                String result = "Dni: " ;
                bool pierwszyRaz = true;
                foreach(Date d in Dni)
                {
                    if (pierwszyRaz)
                    {
                        pierwszyRaz = false;
                    }
                    else
                    {
                        result += ", ";
                    }
                    result += d.Day;
                }
                return result;
            }
        }



    }
}
