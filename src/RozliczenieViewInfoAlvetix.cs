/*
 * The RozliczeniaAlvetix folder view lists trade documents of definition ROZ, filtered by the
 * parameters held in RozParams. InitContext adds a RozParams and the warehouse with symbol PR to
 * the context. CreateView reads the parameters back and calls ViewCreate, which filters by the
 * chosen period, project and budget phase and offers a single new-row button. That button,
 * MyNewRozliczeniaAlvetixAttribute, presets the given document definition and the PR warehouse for
 * the new document.
 */
using System;
using System.Collections.Generic;
using Soneta.Business;
using Soneta.Handel;
using Soneta.Magazyny;
using Soneta.Types;
using Soneta.CRM;
using Soneta.Zadania;
using Soneta.Zadania.Budzetowanie;


[assembly: FolderView(typeof(talsaDex.RozliczeniaAlvetixViewInfo))]
namespace talsaDex
{
    /// <summary>
    /// Marked as default and fills the context for a new DokumentHandlowy; the definition is looked
    /// up by the symbol passed in, while the warehouse symbol PR is fixed.
    /// </summary>
    public class MyNewRozliczeniaAlvetixAttribute : NewRowAttribute
    {
        private string symbol;
        public MyNewRozliczeniaAlvetixAttribute(string nazwa, string symbol)
            : base(nazwa, typeof(DokumentHandlowy))
        {
            this.symbol = symbol;
            Default = true;
        }

        public override void InitContext(Context context)
        {
            base.InitContext(context);

            HandelModule hm = HandelModule.GetInstance(context.Session);
            DefDokHandlowego defDok = hm.DefDokHandlowych.WgSymbolu[symbol];
            context.Set(defDok);

            MagazynyModule mm = MagazynyModule.GetInstance(context.Session);
            Magazyn magazyn = mm.Magazyny.WgSymbol["PR"];
            context.Set(magazyn);
        }

    }
    class RozliczeniaAlvetixViewInfo : ViewInfo 
    {
        public static string DEF_ROZ = "ROZ";
   
        public RozliczeniaAlvetixViewInfo() 
        {
            ResourceName = "RozliczeniaAlvetix";
            this.InitContext += new ContextEventHandler(RozliczeniaAlvetixViewInfo_InitContext);
            this.CreateView += new CreateViewEventHandler(RozliczeniaAlvetixViewInfo_CreateView);
        }

        /// <summary>
        /// The PR warehouse is set on every context initialisation, while RozParams is added
        /// through TryAdd with a factory.
        /// </summary>
        void RozliczeniaAlvetixViewInfo_InitContext(object sender, ContextEventArgs args)
        {
            args.Context.TryAdd<RozParams>(() => new RozParams(args.Context));

            MagazynyModule mm = MagazynyModule.GetInstance(args.Context.Session);
            Magazyn magazyn = mm.Magazyny.WgSymbol["PR"];
            args.Context.Set(magazyn);

        }
        void RozliczeniaAlvetixViewInfo_CreateView(object sender, CreateViewEventArgs args)
        {

            // Without parameters no view is built and args.View is left as it is.
            RozParams pars = (RozParams)args.Context[typeof(RozParams)];
            if (pars == null) return;
            args.View = ViewCreate(pars);
            args.View.AllowNew = true;
            args.View.AllowEdit = true;
            args.View.AllowUpdate = true;

        }
        /// <summary>
        /// Each filter is added only when set, so an empty period, a null project or a null phase
        /// leaves that field unfiltered. Project and phase are matched by ID through the DokProjekt
        /// and DokPozycjaBudżetu features.
        /// </summary>
        public static View ViewCreate(RozParams pars)
        {
            HandelModule hm = HandelModule.GetInstance(pars.Context);
            DefDokHandlowego defDok = hm.DefDokHandlowych.WgSymbolu[DEF_ROZ];
            View v = hm.DokHandlowe.WgDefinicja[defDok].CreateView();

            if (pars.Okres != FromTo.Empty)
            {
                v.Condition &= new FieldCondition.Contain("Data", pars.Okres);
            }
            if (pars.Projekt != null)
            {
                v.Condition &= new FieldCondition.Equal("Features.DokProjekt.ID",pars.Projekt.ID);
            }
            if (pars.FazaProjektu != null)
            {
                v.Condition &= new FieldCondition.Equal("Features.DokPozycjaBudżetu.ID", pars.FazaProjektu.ID);
            }
     
            // New rows use the ROZ definition, so documents added here match the view's definition
            // filter.
            v.NewRows = new NewRowAttribute[] { 
                new MyNewRozliczeniaAlvetixAttribute("Rozliczenie", DEF_ROZ) 
            };
        
            return v;
      
        }


   
    } 


    public class RozParams:ContextBase
    {
        private const string Key = "Rozliczenia";

        public Projekt projekt;
        private PozycjaBudzProj _faza;
        /// <summary>
        /// The period starts as the month containing today.
        /// </summary>
        private FromTo _okres = FromTo.Month(Date.Today);

        public RozParams(Context context) : base(context) { }

        /// <summary>
        /// Okres, Projekt and FazaProjektu each raise OnChanged after storing the new value.
        /// </summary>
        public FromTo Okres
        {
            get
            {
                return _okres;
            }
            set
            {
                _okres = value;
                OnChanged(EventArgs.Empty);
            }
        }
        [Caption("Projekt")]
        public Projekt Projekt
        {
            get
            {
                return projekt;
            }
            set
            {
                projekt = value;
                OnChanged(EventArgs.Empty);
            }
        }
        [Caption("Faza budżetu")]
        public PozycjaBudzProj FazaProjektu
        {
            get
            {
                return _faza;
            }
            set
            {
                _faza = value;
                OnChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// Offers as phases the budget items of the project's base budget whose kind is
        /// RobociznaUslugi or whose symbol starts with ROBO; empty when no project is chosen.
        /// </summary>
        public object GetListFazaProjektu()
        {
            List<PozycjaBudzProj> faznyProjektu = new List<PozycjaBudzProj>();

            if (Projekt != null)
            {
                foreach (PozycjaBudzProj poz in Projekt.BudzetPodstawowy.PozycjeBudzProj)
                {
                    // An item qualifies when either test holds, so both a labour-kind item and a
                    // ROBO-prefixed item of another kind appear.
                    if (poz.RodzajPozycjiBudzetu == RodzajPozycjiBudzetu.RobociznaUslugi || poz.Symbol.StartsWith("ROBO"))
                        faznyProjektu.Add(poz);
                }                
            }
            return faznyProjektu;
        }
    }
    
}
