/*
 * Registers a folder view that lists tasks of one definition as letters. Its InitContext handler
 * adds a PismaParams filter object when the context has none. CreateView builds the list from it:
 * tasks of definition DEF narrowed by period, state, contractor and lead person, with a "new"
 * entry that presets the definition. Each filter setter of PismaParams raises OnChanged.
 */
using System;
using System.Collections.Generic;

using Soneta.Core;
using Soneta.CRM;
using Soneta.Handel;
using Soneta.Kadry;
using Soneta.Zadania;
using Soneta.Zadania.Budzetowanie;


using Soneta.Towary;
using Soneta.Types;

using Soneta.Business;
using Soneta.Business.App;

[assembly: FolderView(typeof(talsaDex.DziennikWychodzacyViewInfo))]
namespace talsaDex
{
    /// <summary>
    /// A new-row attribute for Zadanie, marked Default, that puts the task definition with the
    /// given symbol into the new row's context.
    /// </summary>
    public class MyNewDziennikWychodzacyViewInfoAttribute: NewRowAttribute
    {
        string symbol;
        public MyNewDziennikWychodzacyViewInfoAttribute(string nazwa,string symbol)
            : base(nazwa, typeof(Zadanie))
        {
            this.symbol = symbol;
            this.Default = true;
        }
        public override void InitContext(Context context)
        {
            base.InitContext(context);
            context.Set(ZadaniaModule.GetInstance(context.Session).DefZadan.WgSymbolu[symbol]);
        }
    }

    class DziennikWychodzacyViewInfo:ViewInfo
    {
        /// <summary>
        /// The definition symbol used both for the filter object and for the view.
        /// </summary>
        public static string DEF_ZAD = "W";

        
        public DziennikWychodzacyViewInfo()
        {
            this.ResourceName = "PismaWychodzace";
            this.InitContext += new ContextEventHandler(PismoViewInfo_InitContext);
            
            this.CreateView += new CreateViewEventHandler(PismoViewInfo_CreateView);
        }

        private void PismoViewInfo_InitContext(object sender, ContextEventArgs args)
        {
            // The factory runs only when the context holds no PismaParams yet, so an existing
            // instance and its filters are kept.
            args.Context.TryAdd<PismaParams>(() =>
            {
                return new PismaParams(args.Context,DEF_ZAD);
            });
        }

        public static void PismoViewInfo_CreateView(object sender, CreateViewEventArgs args)
        {

            
            
            // Without filter parameters in the context, args.View is left unset.
            PismaParams pars = (PismaParams)args.Context[typeof(PismaParams)];
            if (pars == null)
                return;
            args.View = PismaViewCreate(pars,DEF_ZAD);
            args.View.AllowNew = true;
            args.View.AllowEdit = true;

            args.View.AllowUpdate = true;

        }

        public static View PismaViewCreate(PismaParams pars, String DEF)
        {

            ZadaniaModule zm = ZadaniaModule.GetInstance(pars.Context);


            DefZadania def = zm.DefZadan.WgSymbolu[DEF];

            View view = zm.Zadania.WgDefinicja[def].CreateView();


            // Conditions are added only for filters that are set; Okres starts as the current
            // month, so by default only tasks whose DataOd falls in that month are listed.
            if (pars.Okres != FromTo.Empty)
            {
                view.Condition &= new FieldCondition.Contain("DataOd", pars.Okres);
            }

            if (pars.Stan != null)
                view.Condition &= new FieldCondition.Equal("StanZadania", pars.Stan);
            
            if (pars.Kontrahent != null)
                view.Condition &= new FieldCondition.Equal("Kontrahent", pars.Kontrahent);

            // Moje takes precedence: when true, the list shows the logged-in operator's tasks and
            // Operator is ignored, which is what IsReadOnlyOperator reports.
            if (pars.Moje)
                view.Condition &= new FieldCondition.Equal("Prowadzacy", pars.Context.Login.Operator);
            else if (pars.Operator != null)
                view.Condition &= new FieldCondition.Equal("Prowadzacy", pars.Operator);



            // Only symbol "P" gets the incoming caption; any other symbol gets the outgoing one.
            String nazwaMenu = "Pismo Wychodzące";
            if(DEF=="P")
                nazwaMenu = "Pismo Przychodzące";

            view.NewRows = new Soneta.Business.NewRowAttribute[] { 
                    new MyNewDziennikWychodzacyViewInfoAttribute(nazwaMenu,DEF)  };
            

            return view;
        }
    }

    public class PismaParams : ContextBase
    {
        private const string Key = "PismaParams";

        public String DEF;

        StanZadania _stanZadania;
        Kontrahent knt=null;
        public bool moje = false;
        public Operator op;
        /// <summary>
        /// Defaults to the month of today's date, computed when the object is created.
        /// </summary>
        FromTo _okres = FromTo.Month(Date.Today);


        public PismaParams(Context context,String _def)
            : base(context)
        {
            DEF = _def;

        }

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

        public Kontrahent Kontrahent
        {
            get
            {
                return this.knt;
            }
            set
            {
                knt = value;
                OnChanged(EventArgs.Empty);
            }
        }
        public bool Moje
        {
            get
            {
                return moje;
            }
            set
            {
                this.moje = value;
                OnChanged(EventArgs.Empty);
            }
        }

        public Operator Operator
        {
            set
            {
                op = value;
                OnChanged(EventArgs.Empty);
            }
            get
            {
                return op;
            }
        }

        public bool IsReadOnlyOperator()
        {
            return Moje;
        }

        [Caption("Stan")]
        public StanZadania Stan
        {
            get{
                return _stanZadania;
            }
            set{
                
                _stanZadania = value;
                OnChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Offers the states of the definition with symbol DEF, so DEF must be set before the list
        /// is requested.
        /// </summary>
        public object GetListStan()
        {
            ZadaniaModule zm = ZadaniaModule.GetInstance(this);

            DefZadania def = zm.DefZadan.WgSymbolu[DEF];

            return zm.StanyZadania.WgDefinicja[def];
        }




    }
}
