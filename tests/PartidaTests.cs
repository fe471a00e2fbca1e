/*
 * Plays started games of short panels to check the wheel: charging and spinning, each segment
 * type's effect on the guessed letters, the wilds and how their turns run out, solving with the
 * record sent to the service and ranked in the hall, the pointer's timing rules and the extra
 * throw. Juego.girarA turns the wheel straight onto a chosen segment, so most checks pick their
 * outcomes instead of spinning.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using static Juego;
using Tipo = quesitoScript.TiposQueso;

public class PartidaTests
{
    static string resultado => init.indicador.textoDeteccion.text;
    static string adivinadas => init.panel.vocalesAdivinadas + "/" + init.panel.consonantesAdivinadas;

    static Juego empezada(string panel)
    {
        Juego j = new Juego();
        j.jugar(panel);
        j.empezar();
        return j;
    }

    [Fact]
    public void girar()
    {
        using Juego j = empezada("Mesa");
        // Fixes Unity's random seed so the spin's random parts repeat between runs.
        Random.InitState(7);
        // The first activarCarga starts charging; the second, half a second later, releases it,
        // spinning the wheel and disabling the button until the wheel stops.
        j.escribir("botonGirar.activarCarga", "esperar 0.5");
        Assert.True(init.botonCarga.isCargando());
        j.escribir("botonGirar.activarCarga");
        Assert.True(init.indicador.ruletaBody.angularVelocity.z > 0);
        Assert.False(init.botonCarga.Habilitado);
        j.escribir("esperar 20");
        Assert.Equal(0, init.indicador.ruletaBody.angularVelocity.z);
        // The stop may land on the segment already under the pointer, which gives the retry
        // message instead of a result.
        Assert.Matches("^Resultado: |^Girando", resultado);
        Assert.True(init.botonCarga.Habilitado);
    }

    [Fact]
    public void efectosDeLosQuesos()
    {
        using Juego j = empezada("Mesa");
        j.girarA(Tipo.MasConsonante);
        Assert.Equal("Resultado: +Consonante", resultado);
        // Mesa's consonants are M and S and its vowels E and A, so each gain reveals one of two
        // letters and each loss takes one back.
        Assert.Matches("^/[MS]$", adivinadas);
        Assert.True(init.botonCarga.Habilitado);
        j.girarA(Tipo.MasVocal);
        Assert.Matches("^[EA]/[MS]$", adivinadas);
        j.girarA(Tipo.MenosConsonante);
        Assert.Matches("^[EA]/$", adivinadas);
        j.girarA(Tipo.MenosVocal);
        Assert.Equal("/", adivinadas);
        Assert.Equal("____", tablero.Substring(0, 4));
        j.girarA(Tipo.Comodin);
        Assert.Equal(3, tablero.Substring(0, 4).Count(c => c == '_'));
        j.girarA(Tipo.Wild);
        // A wild segment either grants a wild or shows one of two messages; in every case some
        // wild counter ends above zero.
        Assert.Matches("Wild [PRN]$|^¡Quesos ocultos|^¡Los quesos malos", resultado);
        Assert.True(init.wildP.Value + init.wildQ.Value + init.wildR.Value + init.wildB.Value + init.wildN.Value > 0);
    }

    [Fact]
    public void wildsYSusTurnos()
    {
        using Juego j = empezada("Mesa");
        // Wild 0 (P) reveals a letter as a clue: one blank fewer, yet the guessed letters stay
        // empty and wildPistas holds one entry.
        init.pulsarWildServerRpc(0, 3);
        Assert.Equal(1, init.wildP.Value);
        Assert.Equal(3, tablero.Substring(0, 4).Count(c => c == '_'));
        Assert.Equal("/", adivinadas);
        Assert.Equal(1, init.wildPistas.Value.Length);
        // Wild 1 shows every segment's label as '?', and wild 3 leaves no -Consonante or -Vocal
        // segment.
        init.pulsarWildServerRpc(1, 2);
        Assert.All(init.indicador.quesos, q => Assert.Equal("?", q.textoQueso.text));
        init.pulsarWildServerRpc(3, 2);
        Assert.DoesNotContain(init.indicador.quesos, q => q.TipoQueso == Tipo.MenosConsonante || q.TipoQueso == Tipo.MenosVocal);
        init.pulsarWildServerRpc(2, 2);
        init.pulsarWildServerRpc(4, 2);
        Assert.Equal(2, init.wildN.Value);
        // Wilds granted with 2 survive one spent turn and are gone after the second, bringing the
        // labels and the losing segments back, while N keeps its 2.
        init.gastarTurnoWild();
        Assert.Equal("?", init.indicador.quesos[0].textoQueso.text);
        Assert.Equal(Tipo.MasVocal, init.indicador.quesos[2].TipoQueso);
        init.gastarTurnoWild();
        Assert.Equal(0, init.wildQ.Value + init.wildR.Value + init.wildB.Value);
        Assert.Equal("+Consonante", init.indicador.quesos[1].textoQueso.text);
        Assert.Equal(Tipo.MenosVocal, init.indicador.quesos[2].TipoQueso);
        Assert.Equal(2, init.wildN.Value);
        // Arguments of -1 grant a wild at random, so the assert accepts whichever counter changed.
        init.pulsarWildServerRpc(-1, -1);
        Assert.True(init.wildP.Value == 2 || init.wildQ.Value == 3 || init.wildR.Value == 3 || init.wildB.Value == 3 || init.wildN.Value == 5);
    }

    [Fact]
    public void resolverRegistraYClasifica()
    {
        using Juego j = empezada("Sol");
        j.girarA(Tipo.MasConsonante);
        j.girarA(Tipo.MasVocal);
        Assert.Equal(Tipo.MasConsonante, init.indicador.quesos[5].TipoQueso);
        // With the web service refusing, the record is retried a few times and lands once it answers
        j.servidor.secreto = "otra";
        j.girarA(Tipo.Comodin);
        // Each retry adds an error to the hall chat, and the count depends on timing, so only a
        // range is checked.
        Assert.InRange(Regex.Matches(de<hallScript>("hall").chats.ToString(), "Error registrando la partida").Count, 1, 15);
        j.servidor.secreto = loginScript.secretoKey;
        j.escribir("esperar 6");
        // The wildcard revealed the last letter, so SOL is solved, the button stays off and the
        // clock stops.
        Assert.Equal("SOL", tablero.Substring(0, 3));
        Assert.False(init.botonCarga.Habilitado);
        string reloj = de<TMPro.TMP_Text>("textoTiempo").text;
        j.escribir("esperar 3");
        Assert.Equal(reloj, de<TMPro.TMP_Text>("textoTiempo").text);
        // The panel ID follows the 10-character "Panel ID: " prefix, and element 0 of the split is
        // the empty text before the first '¬'. In the row, index 1 holds the companions, 5 the end
        // time and 8 the points, the order filaScript.setFila reads.
        string[] fila = j.publicar("obtenerPartidas", "usuario_panel=ana", "panel_ID=" + de<hallScript>("hall").panelIDTexto.text.Substring(10)).Split('¬')[1].Split('|');
        Assert.Equal("ana,", fila[1]);
        Assert.NotEqual("", fila[5]);
        Assert.NotEqual("0", fila[8]);
        filaScript mostrada = de<hallScript>("hall").filaActual;
        Assert.Equal("1", mostrada.posicionTexto.text);
        Assert.Equal(fila[8], mostrada.puntosTexto.text);
    }

    [Fact]
    public void indicador()
    {
        using Juego j = empezada("Mesa");
        j.girarA(Tipo.MasConsonante);
        string antes = adivinadas;
        // The same segment again: no effect, spin again after tiempoNextTurnMax
        quesitoScript mismo = bajoElIndicador;
        init.botonCarga.Habilitado = false;
        // Leaving and re-entering the same segment's collider, with the button off, stands for a
        // wheel that stopped where it was.
        init.indicador.gameObject.SendMessage("OnTriggerExit", mismo.GetComponent<Collider>());
        init.indicador.gameObject.SendMessage("OnTriggerEnter", mismo.GetComponent<Collider>());
        j.escribir("esperar 0.5");
        Assert.Equal("Girando... si no gira, repite tirada", resultado);
        Assert.False(init.botonCarga.Habilitado);
        j.escribir("esperar 1");
        Assert.True(init.botonCarga.Habilitado);
        Assert.Equal(antes, adivinadas);
        // A gain waits tiempoMostradoResultadoMax before it applies
        int i = System.Array.FindIndex(init.indicador.quesos, q => q.TipoQueso == Tipo.MasVocal);
        // Each segment spans 40 degrees here, as girarA's 360 / quesos.Length gives for nine
        // segments; the extra half puts the segment's middle under the pointer.
        init.ruleta.transform.eulerAngles = new Vector3(0, 0, -(i + 0.5f) * 40);
        j.escribir("esperar 0.5");
        Assert.Equal(antes, adivinadas);
        j.escribir("esperar 1");
        Assert.NotEqual(antes, adivinadas);
        // The randoms skip the kind that is exhausted, and stay good under B
        init.panel.revelar("M", false);
        init.panel.revelar("S", false);
        // With M and S revealed the consonants are exhausted; 200 draws must never give '1' but
        // must give '5', and under wild B only 0, 2 and 3 may appear.
        Assert.Equal(1, init.panel.vocalesOConsonantesAdivinadas);
        string randoms = string.Concat(Enumerable.Range(0, 200).Select(n => init.indicador.generarRandoms()));
        Assert.DoesNotContain('1', randoms);
        Assert.Contains('5', randoms);
        init.wildB.Value = 1;
        randoms = string.Concat(Enumerable.Range(0, 200).Select(n => init.indicador.generarRandoms()));
        Assert.Matches("^[023]+$", randoms);
    }

    [Fact]
    public void tiroExtra()
    {
        using Juego j = empezada("Mesa");
        init.wildN.Value = 1;
        j.escribir("botonGirar.activarCarga", "botonGirar.activarCarga");
        // With one N wild, the second press releases the throw yet leaves the button on for an
        // extra throw.
        Assert.True(init.botonCarga.extraTiroPosible && init.botonCarga.Habilitado);
        j.escribir("botonGirar.activarCarga");
        Assert.Equal(0, init.wildN.Value);
        Assert.False(init.botonCarga.extraTiroPosible);
        // The third press started the extra throw and spent the wild; this one releases it, and
        // with no extra left the button goes off.
        j.escribir("botonGirar.activarCarga");
        Assert.False(init.botonCarga.Habilitado);
    }
}
