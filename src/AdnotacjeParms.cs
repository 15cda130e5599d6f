using System;
using Soneta.Business;
using Soneta.Types;
using Soneta.Zadania;

namespace talsaDex
{
    /// <summary>
    /// Parameters of "Dodaj adnotacje" on a connection order or its project. The *Org values keep
    /// what was loaded, so the action writes only what the user changed.
    /// </summary>
    public class AdnotacjeParms : ContextBase
    {
        public AdnotacjeParms(Context cx)
            : base(cx)
        {
            // The task comes from the context, or else from the project's "ZleceniePrzylacz"
            // feature, as in PostepPracParms.
            if (cx.Contains(typeof(Zadanie)))
                cx.Get<Zadanie>(out z);
            else if (cx.Contains(typeof(Projekt)))
            {
                cx.Get<Projekt>(out projekt);
                z = (Zadanie)projekt.Features["ZleceniePrzylacz"];
            }
            tekst = z.Opis;
            // The deadline is the one in force today in the history feature.
            termin = terminOrg = (Date)z.Features["PrzyDataRealizacjiZlec", Date.Today];
            dataKontaktu = DataKontaktuOrg = (Date)z.Features["PrzDataKontaktOdb"];
            stanZlecenia = StanZleceniaOrg = z.StanZadania;
        }

        Zadanie z;
        Projekt projekt;
        string tekst;
        Date termin;
        Date dataKontaktu;
        StanZadania stanZlecenia;

        public Date terminOrg;
        public Date DataKontaktuOrg;
        public StanZadania StanZleceniaOrg;

        [Caption("Opis")]
        [Priority(1)]
        public string Tekst
        {
            get { return tekst; }
            set { tekst = value; OnChanged(EventArgs.Empty); }
        }

        [Caption("Termin realizacji")]
        [Priority(2)]
        public Date Termin
        {
            get { return termin; }
            set { termin = value; OnChanged(EventArgs.Empty); }
        }

        [Caption("Data kontaktu")]
        [Priority(3)]
        public Date DataKontaktu
        {
            get { return dataKontaktu; }
            set { dataKontaktu = value; OnChanged(EventArgs.Empty); }
        }

        [Caption("Stan zlecenia")]
        [Priority(4)]
        public StanZadania StanZlecenia
        {
            get { return stanZlecenia; }
            set { stanZlecenia = value; OnChanged(EventArgs.Empty); }
        }
    }
}
