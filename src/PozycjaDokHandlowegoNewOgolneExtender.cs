/*
 * A worker for trade document lines that shows, on lines of ROZ documents only, the tasks settled
 * by that line: the IDs in its PracaIds and PremiaIds features are joined into one list, which
 * filters all tasks by ID.
 */
using System.Linq;
using Soneta.Business;
using Soneta.CRM;
using Soneta.Handel;
using Soneta.Core;
using Soneta.Zadania;

[assembly: Worker(typeof(talsaDex.PozycjaDokHandlowegoNewOgolneExtender), typeof(PozycjaDokHandlowego))]
namespace talsaDex
{
    class PozycjaDokHandlowegoNewOgolneExtender
    {
        [Context]
        public PozycjaDokHandlowego Pozycja { get; set; }
        public View KartyPracy
        {
            get
            {
                ZadaniaModule zm = ZadaniaModule.GetInstance(Pozycja.Session);
                string[] pracaids = (string[])Pozycja.Features["PracaIds"];
                string[] premiaids = (string[])Pozycja.Features["PremiaIds"];
                // A missing feature counts as empty, so a line with neither feature gives an empty
                // view.
                string[] ids = (pracaids ?? new string[0]).Concat(premiaids ?? new string[0]).ToArray();

                View rozV =  zm.Zadania.CreateView();
                rozV.Condition &= new FieldCondition.In("ID", ids);
                return rozV;
            }
        }

        public bool isVisible
        {
            get
            {
                return this.Pozycja.Dokument.Definicja.Symbol == "ROZ";
            }
        }
    }
}
