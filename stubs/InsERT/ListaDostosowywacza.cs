// Stand-in of the host's adapter package list (real nexo only): adapting the program to a
// company's nexo version fetches nexo's own packages, which only the real nexo has. Here the
// list names the nexo SDK parts the program binds to; the nexo stand-in in this folder provides them.
using System.Collections.Generic;

public static class ListaDostosowywacza
{
    private static readonly List<string> pakiety = new List<string>
    {
        "InsERT.Moria.Sfera",
        "InsERT.Moria.ModelDanych",
        "InsERT.Moria.Asortymenty",
        "InsERT.Moria.Klienci",
        "InsERT.Moria.Dokumenty.Logistyka",
        "InsERT.Moria.PolaWlasne",
        "InsERT.Mox.ObiektyBiznesowe"
    };

    /// <summary>
    /// Packages the adapter fetches; a copy, so callers cannot change the list.
    /// </summary>
    public static List<string> PobierzListePomijajBlad()
    {
        return new List<string>(pakiety);
    }
}
