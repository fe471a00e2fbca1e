/*
 * Checks the rules kept by single objects: a board cell's states for each kind of letter, a
 * hall-of-fame row parsed from a service row with its elapsed time and points, and the console
 * clock following real time.
 */
using System;
using UnityEngine;
using Xunit;
using static Juego;

public class ReglasTests
{
    [Fact]
    public void letrasDeLaCelda()
    {
        using Juego j = new Juego();
        celdaScript celda = init.panel.celdas[0];
        celda.Letra = " ";
        Assert.Equal(celdaScript.ESTADO_DESACTIVADO, celda.Estado);
        Assert.False(celda.letraText.gameObject.activeSelf);
        Assert.Same(celda.celdaInhabilidad, celda.celdaDetrasMesh.material);
        // A letter starts blank; 'o' misses, while 'ñ' with true hits 'Ñ' and leaves the cell in
        // the tried state.
        celda.Letra = "Ñ";
        Assert.Equal(celdaScript.ESTADO_ENBLANCO, celda.Estado);
        Assert.True(celda.letraText.gameObject.activeSelf);
        Assert.False(celda.comprobarAcertado("o", false));
        Assert.True(celda.comprobarAcertado("ñ", true));
        Assert.Equal(celdaScript.ESTADO_INTENTADO, celda.Estado);
        celda.Letra = "a";
        Assert.False(celda.comprobarAcertado("a", false));
        // A sign such as '¿' is shown from the start; any text other than one character throws.
        celda.Letra = "¿";
        Assert.Equal(celdaScript.ESTADO_DESPLEGADO, celda.Estado);
        Assert.Throws<Exception>(() => celda.Letra = "ab");
        Assert.Throws<Exception>(() => celda.Letra = "");
    }

    [Fact]
    public void filaTiempoYPuntos()
    {
        using Juego j = new Juego();
        filaScript fila = UnityEngine.Object.Instantiate(de<hallScript>("hall").filaPrefab, null).GetComponent<filaScript>();
        // setFila returns 1 for a row with an end time and 0 for one without. The companions
        // "bob,eva," count as 2 users and an empty list as 1, and 10:00:00 to 11:02:03 shows as
        // 01:02:03.
        Assert.Equal(1, fila.setFila("ana|bob,eva,|SALA1|0|2026-01-01 10:00:00|2026-01-01 11:02:03|AE|MS|123.45|1,2,3,4,5|T".Split('|')));
        Assert.Equal("2", fila.numUsuariosTexto.text);
        Assert.Equal("01:02:03", fila.tiempoEmpleadoTexto.text);
        Assert.Equal("123.45", fila.puntosTexto.text);
        Assert.False(fila.SalaPropietario);
        Assert.Equal("T", fila.WildsPistas);
        Assert.Equal(new[] { 1, 2, 3, 4, 5 }, new[] { fila.wildP, fila.wildQ, fila.wildR, fila.wildB, fila.wildN });
        filaScript otra = UnityEngine.Object.Instantiate(de<hallScript>("hall").filaPrefab, null).GetComponent<filaScript>();
        Assert.Equal(0, otra.setFila("ana||SALA2|1|2026-01-01 10:00:00||||0|0,0,0,0,0|".Split('|')));
        Assert.Equal("1", otra.numUsuariosTexto.text);
        Assert.Equal("", otra.tiempoEmpleadoTexto.text);
        // An elapsed time that crosses a year boundary still comes out as one day.
        Assert.Equal(TimeSpan.FromDays(1), filaScript.calcularTiempoTrascurrido("2026-12-31 23:00:00", "2027-01-01 23:00:00"));
        // Points come back as text with two decimals; 250.00 is also what a 4-minute finished game
        // shows in the hall of fame.
        Assert.Equal("250.00", filaScript.calcularPuntos(1, 240, 1));
        Assert.Equal("125.82", filaScript.calcularPuntos(2, 900, 4));
    }

    // The start's frames follow the real clock: none before its time, and those due while the player typed run at the next line
    [Fact]
    public void framesAlRelojReal()
    {
        using Juego j = new Juego();
        // The constructor turned the real clock off, so it is switched on before reiniciar builds
        // a new scene and console.
        Consola.relojReal = true;
        j.reiniciar();
        System.Diagnostics.Stopwatch reloj = System.Diagnostics.Stopwatch.StartNew();
        j.escribir("esperar 1");
        Assert.True(reloj.Elapsed.TotalSeconds >= 1);
        System.Threading.Thread.Sleep(1000);
        j.escribir("");
        Assert.True(Time.time >= 2);
    }
}
