/*
 * Checks the room a panel opens: the hall of fame built from finished games, creating and joining
 * the networked room, chat, closing and reopening the hall, readiness and the game's start,
 * leaving, and resuming a room with its progress in a new session. Results are read from the
 * scene's texts, the script fields and the games the service stored.
 */
using System.Linq;
using MLAPI;
using UnityEngine;
using Xunit;
using static Juego;

public class SalaTests
{
    static string campoChat => de<TMPro.TMP_InputField>("campoChat").text;

    // The hall of fame's shown rows: user, time, position, points.
    static string[] filas() => de<hallScript>("hall").contenidoHOF.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf)
        .Select(t => t.GetComponent<filaScript>()).Select(f => string.Join(" ", f.usuarioTexto.text, f.tiempoEmpleadoTexto.text, f.posicionTexto.text, f.puntosTexto.text)).ToArray();

    /// <summary>
    /// Stores a finished game (modoGuardado 2) on diario's panel 1-01, begun at 10:00:00, ended at
    /// fin and played by the user alone.
    /// </summary>
    static void terminada(Juego j, string usuario, string sala, string fin)
    {
        j.publicar("registrarPartidas", "modoGuardado=2", "usuario_panel=diario", "panel_ID=1-01", "usuario_main=" + usuario, "sala=" + sala, "sala_propietario=1",
            "tiempo_inicio=2026-01-01 10:00:00", "tiempo_fin=2026-01-01 " + fin, "companeros=" + usuario + ",", "puntos_tiempo=-1");
    }

    [Fact]
    public void salonDeLaFamaYRefrescar()
    {
        using Juego j = new Juego();
        j.panelDiario("1-01", "Sol");
        terminada(j, "bob", "AAAAA", "10:04:00");
        terminada(j, "eva", "BBBBB", "10:16:00");
        j.publicar("registrarPartidas", "modoGuardado=0", "usuario_panel=diario", "panel_ID=1-01", "usuario_main=ivo", "sala=CCCCC", "sala_propietario=1", "tiempo_inicio=2026-01-01 10:00:00");
        j.entrar();
        // Only finished games rank, so ivo's started game is missing; the shorter game ranks
        // first, with 4 minutes giving 250.00 and 16 minutes 175.00.
        Assert.Equal(new[] { "bob 00:04:00 1 250.00", "eva 00:16:00 2 175.00" }, filas());
        terminada(j, "eva", "DDDDD", "10:01:00");
        j.escribir("hall.pulsarRefrescarHOF");
        // After refreshing, eva's one-minute game enters second at 233.33 and her other row moves
        // to 3, so one user can hold several rows.
        Assert.Equal(new[] { "bob 00:04:00 1 250.00", "eva 00:01:00 2 233.33", "eva 00:16:00 3 175.00" }, filas());
    }

    [Fact]
    public void crearSalaYUnirse()
    {
        using Juego j = new Juego();
        j.jugar("El sol");
        Assert.Equal("LISTOS: 0/1", de<TMPro.TMP_Text>("textoSalaNumUsuarios").text);
        Assert.Contains("<b>[ana]</b>  se ha unido", campoChat);
        // The room name joins the user, the panel ID and a five-character code drawn from A-Z and
        // 2-9.
        Assert.Matches("^ana_[0-9]{8}-01_[A-Z2-9]{5}$", de<MLAPI.Transports.PhotonRealtime.PhotonRealtimeTransport>("NetworkManager").RoomName);
        Assert.Equal("ana", init.usuario.nombreUsuario.Value);
        Assert.True(de<botonGenericScript>("botonStart").col.enabled);
    }

    [Fact]
    public void chat()
    {
        using Juego j = new Juego();
        j.jugar("El sol");
        j.escribir("escribirChatInput.text hola <b>", "hall.pulsarEnviarChat true");
        // A '<' is refused with a warning; a sent message clears the input, and after leaving the
        // room sending reports that the player is not connected.
        Assert.EndsWith("¡CONTIENE CARACTERES NO PERMITIDOS!</b></color>\n", campoChat);
        j.escribir("escribirChatInput.text hola", "hall.pulsarEnviarChat true");
        Assert.EndsWith("<b>[ana]</b> hola\n", campoChat);
        Assert.Equal("", de<UnityEngine.UI.InputField>("escribirChatInput").text);
        j.escribir("botonCamHall.pulsarKillUsuario", "escribirChatInput.text hola", "hall.pulsarEnviarChat true");
        Assert.EndsWith("¡NO ESTÁS CONECTADO!</b></color>\n", campoChat);
    }

    [Fact]
    public void cerrarYAbrirElHall()
    {
        using Juego j = new Juego();
        j.jugar("El sol");
        // A message sent while the hall is closed switches the hall button to the active material,
        // and opening the hall prints the chat and restores the normal material.
        j.escribir("hall.pulsarAtras", "escribirChatInput.text hola", "hall.pulsarEnviarChat true");
        Assert.False(de<hallScript>("hall").panelHall.activeSelf);
        Assert.Equal(-1, init.primerClick);
        Assert.Same(init.botonHallChatActivoMaterial, init.botonHallChatRenderer.material);
        Assert.Contains("campoChat: ", j.escribir("botonCamHall.pulsarHall"));
        Assert.Same(init.botonHallChatMaterial, init.botonHallChatRenderer.material);
        Assert.EndsWith("<b>[ana]</b> hola\n", campoChat);
        Assert.Equal(2, init.primerClick);
    }

    [Fact]
    public void listoYEmpezar()
    {
        using Juego j = new Juego();
        j.jugar("El sol");
        Assert.False(init.ruleta.activeSelf);
        j.empezar();
        Assert.Equal("LISTOS: 1/1", de<TMPro.TMP_Text>("textoSalaNumUsuarios").text);
        Assert.True(init.empezado.Value);
        Assert.True(init.ruleta.activeSelf && init.panel.gameObject.activeSelf);
        Assert.False(de<botonGenericScript>("botonStart").col.enabled);
        Assert.DoesNotContain(init.indicador.quesos, q => q.TipoQueso == quesitoScript.TiposQueso.Random);
        // Starting stores a started game on the service, with empty companions, this room and an
        // owner flag of 1.
        Assert.StartsWith("¬ana||" + init.salaNombre + "|1|", j.publicar("obtenerPartidas", "usuario_panel=ana", "panel_ID=" + de<hallScript>("hall").panelIDTexto.text.Substring(10)));
        Assert.True(init.botonCarga.Habilitado);
    }

    [Fact]
    public void salirDeLaSala()
    {
        using Juego j = new Juego();
        j.jugar("El sol");
        j.empezar();
        // Leaving the room clears the user list, stops hosting, posts the leave message and resets
        // the panel time to -1.
        j.escribir("botonCamHall.pulsarKillUsuario");
        Assert.Equal("DESCONECTADO", de<TMPro.TMP_Text>("textoSalaNumUsuarios").text);
        Assert.Null(init.usuario);
        Assert.Empty(init.usuarios);
        Assert.False(NetworkManager.Singleton.IsHost);
        Assert.Contains("<b>[ana]</b> ha salido.", campoChat);
        Assert.Equal(-1, init.TiempoPanel);
    }

    [Fact]
    public void reanudarSalaConSuProgreso()
    {
        using Juego j = new Juego();
        j.panelDiario("1-01", "Mesa");
        j.entrar();
        j.empezar();
        // Progress made before leaving: two gains, plus wilds P and Q, with Q granted 3 turns.
        j.girarA(quesitoScript.TiposQueso.MasConsonante);
        init.pulsarWildServerRpc(0, 3);
        init.pulsarWildServerRpc(1, 3);
        j.girarA(quesitoScript.TiposQueso.MasVocal);
        string sala = init.salaNombre, antes = tablero;
        j.escribir("botonCamHall.pulsarKillUsuario");
        // A new session against the same service, in which the same panel is entered again.
        j.reiniciar();
        j.conectar("ana");
        j.escribir("login.pulsarClassic", "login.pulsarObtenerPanelPersonalizado");
        j.empezar();
        // The room and the board come back; Q's 3 turns dropped to 2 with the spin made after it,
        // and its '?' labels remain.
        Assert.Equal(sala, init.salaNombre);
        Assert.Equal(antes, tablero);
        Assert.Equal(2, init.panel.vocalesAdivinadas.Length + init.panel.consonantesAdivinadas.Length);
        Assert.Equal(1, init.wildP.Value);
        Assert.Equal(2, init.wildQ.Value);
        Assert.All(init.indicador.quesos, q => Assert.Equal("?", q.textoQueso.text));
    }
}
