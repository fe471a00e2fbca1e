/*
 * Checks classic mode's panel screens: the user and panel dropdowns built from the service's
 * users, panels and saved games, favourites, entering a panel's room, and registering, overwriting
 * and deleting panels under their ID rules. Data is seeded either by posting forms straight to the
 * service or through typed lines, and then the options, field texts and service replies are
 * compared.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Juego;

public class PanelTests
{
    /// <summary>
    /// Each option shows its text, plus its image's name when it has one, joined with "; ".
    /// </summary>
    static string opciones(string dropdown) => string.Join("; ", de<Dropdown>(dropdown).options.Select(o => o.text + (o.image != null ? " " + o.image.name : "")));

    [Fact]
    public void modoClassicListaUsuariosYPaneles()
    {
        using Juego j = new Juego();
        j.registrar("ana");
        j.panelDiario("20260101-01", "Uno");
        j.panelDiario("20260101-02", "Dos");
        j.panelDiario("20260101-03", "Tres");
        j.panelDiario("20260101-04", "Cuatro");
        // Seed: four visible daily panels, a hidden fifth one and a hidden panel of ana's, then
        // one finished game (modoGuardado 2, with an end time) and one only started (modoGuardado
        // 0) on panels 01 and 02.
        j.publicar("registrarPaneles", "usuario=diario", "panel_ID=20260101-05", "pista=P", "panel=Oculto", "visibilidad=0");
        j.publicar("registrarPaneles", "usuario=ana", "panel_ID=20260101-01", "pista=P", "panel=Mio", "visibilidad=0");
        string[] partida = { "usuario_panel=diario", "usuario_main=ana", "sala_propietario=1", "tiempo_inicio=2026-01-01 10:00:00" };
        j.publicar("registrarPartidas", partida.Concat(new[] { "modoGuardado=2", "panel_ID=20260101-01", "sala=AAAAA", "tiempo_fin=2026-01-01 10:04:00", "companeros=ana,", "puntos_tiempo=-1" }).ToArray());
        j.publicar("registrarPartidas", partida.Concat(new[] { "modoGuardado=0", "panel_ID=20260101-02", "sala=BBBBB" }).ToArray());
        j.conectar("ana");
        j.escribir("login.pulsarClassic");
        // diario counts 4 because the hidden 05 is left out, and ana counts 0 for the same reason.
        Assert.Equal("diario | 4 favoritoImagen; ana | 0", opciones("usuarioDropdown"));
        // Panel 01 is marked solved from the finished game, 02 started, and the hidden 05 is
        // absent.
        Assert.Equal("20260101-01 solucionadoImagen; 20260101-02 empezadoImagen; 20260101-03; 20260101-04", opciones("panelIDDropdown"));
        Assert.Equal("20260101-01", de<InputField>("panelIDPPField").text);
        j.escribir("usuarioDropdown.value 1");
        // Selecting ana lists her own hidden panel, marked as hidden.
        Assert.Equal("20260101-01 ocultoImagen", opciones("panelIDDropdown"));
        Assert.False(de<Toggle>("usuFavoritoToggle").isOn);
    }

    [Fact]
    public void marcarYDesmarcarFavorito()
    {
        using Juego j = new Juego();
        j.registrar("ana");
        j.publicar("registrarUsuarios", "usuario=diario", "hash=h", "salt=s", "email=e");
        j.publicar("registrarUsuarios", "usuario=bob", "hash=h", "salt=s", "email=e");
        j.conectar("ana");
        // Index 2 is bob, the user the later asserts find marked; going back and reopening classic
        // rebuilds the list, where bob now comes before ana.
        j.escribir("login.pulsarClassic", "usuarioDropdown.value 2", "usuFavoritoToggle.isOn true", "login.pulsarAtras", "login.pulsarClassic");
        Assert.Equal("diario | 0 favoritoImagen; bob | 0 favoritoImagen; ana | 0", opciones("usuarioDropdown"));
        j.escribir("usuarioDropdown.value 1");
        Assert.True(de<Toggle>("usuFavoritoToggle").isOn);
        j.escribir("usuFavoritoToggle.isOn false");
        // Unmarking the only favourite empties the usuFavoritos preference, and bob's mark
        // disappears without a reopen, though the order stays.
        Assert.Equal("", PlayerPrefs.GetString("usuFavoritos", ""));
        Assert.Equal("diario | 0 favoritoImagen; bob | 0; ana | 0", opciones("usuarioDropdown"));
    }

    [Fact]
    public void entrarEnUnPanel()
    {
        using Juego j = new Juego();
        j.panelDiario("20260101-01", "Hola, mundo");
        j.entrar();
        Assert.Null(GameObject.Find("/login"));
        Assert.Equal("Panel ID: 20260101-01", texto("panelIDTexto"));
        Assert.Equal("Creador: diario", texto("creadorPanelTexto"));
        Assert.Equal("Pista: P", de<TMPro.TMP_Text>("pistaTexto").text);
        // The board hides letters as '_' but shows the comma and the space of "Hola, mundo".
        Assert.StartsWith("____, _____   |", tablero);
    }

    [Fact]
    public void registrarPanelNuevoYJugarlo()
    {
        using Juego j = new Juego();
        j.jugar("El sol");
        // With no ID typed, the new panel gets today's date and counter 01; the stored clue gains
        // the "Pista: " prefix and visibility 1.
        string id = DateTime.Now.ToString("yyyyMMdd") + "-01";
        Assert.Equal("¬" + id + "|ana|Pista: Pista|El sol|1¬", j.publicar("obtenerPaneles", "buscarPorUsuario=ana"));
        Assert.Equal("Panel ID: " + id, texto("panelIDTexto"));
        Assert.StartsWith("__ ___", tablero);
    }

    [Fact]
    public void sobreescribirYBorrarPanel()
    {
        using Juego j = new Juego();
        j.registrar("ana");
        j.conectar("ana");
        foreach (string id in new[] { "7-01", "7-02" })
        {
            j.publicar("registrarPaneles", "usuario=ana", "panel_ID=" + id, "pista=Pista: Vieja", "panel=Viejo", "visibilidad=1");
            j.publicar("registrarPartidas", "modoGuardado=0", "usuario_panel=ana", "panel_ID=" + id, "usuario_main=bob", "sala=AAAAA", "sala_propietario=1", "tiempo_inicio=2026-01-01 10:00:00");
        }
        j.escribir("login.pulsarClassic", "panelIDRegistrarPPField.text 7-01", "panelPPField.text Nuevo", "login.pulsarRegistrarPanelPersonalizado");
        // Registering over an existing ID only warns and loads the stored text into the field,
        // replacing what was typed.
        Assert.StartsWith("Ya existe panel con ese código", texto("estadoPP"));
        Assert.Equal("Viejo", de<InputField>("panelPPField").text);
        // An empty panel text then deletes the panel along with its saved games, so
        // obtenerPartidas answers a bare '¬'.
        j.escribir("panelPPField.text ", "login.pulsarRegistrarPanelPersonalizado");
        Assert.Equal("Panel '7-01' de 'ana' eliminado", texto("estadoPP"));
        Assert.Equal("¬", j.publicar("obtenerPartidas", "usuario_panel=ana", "panel_ID=7-01"));
        // Typing the text again after the warning overwrites it: the text is replaced, the clue
        // kept and the games deleted.
        j.escribir("panelIDRegistrarPPField.text 7-02", "panelPPField.text Nuevo", "login.pulsarRegistrarPanelPersonalizado",
            "panelPPField.text Nuevo", "login.pulsarRegistrarPanelPersonalizado");
        Assert.Equal("¬7-02|ana|Pista: Vieja|Nuevo|1¬", j.publicar("obtenerPaneles", "buscarPorUsuario=ana"));
        Assert.Equal("¬", j.publicar("obtenerPartidas", "usuario_panel=ana", "panel_ID=7-02"));
        Assert.StartsWith("_____", tablero);
    }

    [Fact]
    public void formatoDelIdYLimiteDiario()
    {
        using Juego j = new Juego();
        j.registrar("ana");
        j.conectar("ana");
        j.escribir("login.pulsarClassic", "panelPPField.text Hola");
        // Rejected: a one-digit counter, counter 00, and letters before the dash.
        foreach (string id in new[] { "2026-1", "20260101-00", "abc-01" })
        {
            j.escribir("panelIDRegistrarPPField.text " + id, "login.pulsarRegistrarPanelPersonalizado");
            Assert.StartsWith("ID del panel a registrar no sigue el formato", texto("estadoPP"));
        }
        // Taking counters 01 to 99 for today leaves no free counter for the automatic ID that the
        // empty ID field asks for.
        for (int n = 1; n <= 99; n++)
        {
            j.publicar("registrarPaneles", "usuario=ana", "panel_ID=" + DateTime.Now.ToString("yyyyMMdd") + "-" + n.ToString("D2"), "pista=P", "panel=X", "visibilidad=1");
        }
        j.escribir("panelIDRegistrarPPField.text ", "login.pulsarRegistrarPanelPersonalizado");
        Assert.Equal("Demasiados paneles al día", texto("estadoPP"));
    }
}
