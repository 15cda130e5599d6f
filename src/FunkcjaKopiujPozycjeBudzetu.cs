/*
 * Copies a position of a project budget, together with all its sub-positions and their amounts,
 * and gives the copies a new code. Funkcja takes the old code from the selected position's Symbol
 * and the new code from KopiujPozycjeParms. DodajPozycje then creates the copy under the same
 * parent and recurses into each child. Each created position and its amounts are saved in their
 * own transactions.
 */
using Soneta.Business;
using Soneta.Types;
using Soneta.Zadania.Budzetowanie;
using Soneta.Zadania;
using Soneta.Business.Db;
using Soneta.CRM;
using Soneta.Core;
using Soneta.Kasa;
using System;
using Soneta.Produkcja.DokumentDocelowyWorkers;
using Soneta.Produkcja;
using Soneta.Handel.RelacjeDokumentow.Api;
using static  Soneta.Produkcja.DokumentDocelowyWorkers.WybieraniePozycjiTechnologiiWorker;

[assembly: Worker(typeof(talsaDex.FunkcjaKopiujPozycjeBudzetu), typeof(PozycjaBudzProj))]
namespace talsaDex
{
public class FunkcjaKopiujPozycjeBudzetu
{
    Context cx;
    [Context]
    public Context Context
    {
        get { return cx; }
        set { cx = value; }
    }
    
    PozycjaBudzProj pozycja;
    [Context]
    public PozycjaBudzProj Pozycja
    {
        get { return pozycja; }
        set { pozycja = value; }
    }
    
    [Context]
    public KopiujPozycjeParms Parms { get; set; }
    
    [Action("Kopiuj pozycje budżetu",
        Description = "Kopiuj pozycje budżetu", Priority = 1000,
        Icon = ActionIcon.Accept, Mode=ActionMode.SingleSession,Target=ActionTarget.ToolbarWithText)]
    public void Funkcja()
    {
        string staryKod =  Pozycja.Symbol;
        string nowykod = Parms.KodNowejPozycji;
        // Passing the original's Nadrzedna makes the top copy a sibling of the original.
        DodajPozycje(Pozycja,Pozycja.Nadrzedna, staryKod,nowykod);
    }
    
    public static void DodajPozycje(PozycjaBudzProj pozycjaKopiowana, PozycjaBudzProj nadrzedna, string staryKod, string nowyKod)
    {
        var nowaPozycja  = new PozycjaBudzProj();
        var moduł = ZadaniaModule.GetInstance(pozycjaKopiowana.Session);
        using(ITransaction t = pozycjaKopiowana.Session.Logout(true))
        {
            moduł.PozycjeBudzProj.AddRow(nowaPozycja);
            nowaPozycja.BudzetProjektu = pozycjaKopiowana.BudzetProjektu;
            // A null parent leaves the copy at the top level of the budget.
            if (nadrzedna!=null)
                nowaPozycja.Nadrzedna = nadrzedna;
            // Every occurrence of the old code in the symbol is replaced. Copying "A1" as
            // "A1-Kopia" turns child "A1.2" into "A1-Kopia.2".
            nowaPozycja.Symbol =  pozycjaKopiowana.Symbol.Replace(staryKod, nowyKod);
            nowaPozycja.Nazwa = pozycjaKopiowana.Nazwa;
            nowaPozycja.RodzajPozycjiBudzetu = pozycjaKopiowana.RodzajPozycjiBudzetu;
            t.CommitUI();    
        }
        // Amounts and children are copied after the new position's transaction is committed, and
        // each child is attached to nowaPozycja as its parent.
        KopiujKwotyBudzetu(pozycjaKopiowana, nowaPozycja);
        
        foreach (PozycjaBudzProj podrzedna in pozycjaKopiowana.Podrzedne)
        {
            DodajPozycje(podrzedna,nowaPozycja,staryKod,nowyKod);
        }
        
    }

    public static void KopiujKwotyBudzetu(PozycjaBudzProj org,  PozycjaBudzProj kopia)
    {
        var moduł = ZadaniaModule.GetInstance(org.Session);
        using (ITransaction t = org.Session.Logout(true))
        {
            // Each amount of the original gets one new amount row with the same type and value,
            // attached to the copy.
            foreach (KwotaBudzProj kwota in org.KwotyBudzProj)
            {
                var nowaKwota = new KwotaBudzProj(); 
                moduł.KwotyBudzProj.AddRow(nowaKwota);
                nowaKwota.RodzajKwotyBudzProj = kwota.RodzajKwotyBudzProj;
                nowaKwota.PozycjaBudzProj = kopia;
                nowaKwota.Kwota = kwota.Kwota;
               } 
            t.CommitUI();            
        }
    }

    public class KopiujPozycjeParms: ContextBase
    {
        string KodStary;
        string kodNowy;
        /// <summary>
        /// When the context holds a budget position, the proposed new code is its symbol with
        /// "-Kopia" appended, so "A1" becomes "A1-Kopia". Otherwise both codes stay null.
        /// </summary>
        public KopiujPozycjeParms(Context context) : base(context)
        {
            if (context.Contains(typeof(PozycjaBudzProj)))
            {
                var budzet = (PozycjaBudzProj) context[typeof(PozycjaBudzProj)];
                KodStary = budzet.Symbol;
                kodNowy = KodStary + "-Kopia";

            }
        }

        [Caption("Kod nowej pozycji")]
        public string KodNowejPozycji
        {
            get { return kodNowy; }
            set
            {
                // A new code equal to the old one would leave every copied symbol unchanged by the
                // Replace in DodajPozycje, so it is rejected with an exception.
                if (KodStary == value)
                    throw new Exception("nowy kod musi się różnić od starego");
                kodNowy=value;
            }
        }
    }
}


}
