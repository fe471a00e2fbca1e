/*
 * Coordinates a room's game. Ready flags lead to onImReadyChanged, where the host, once every user
 * is ready, sets empezado and calls empezarClientRpc so each client runs activarPanel.
 * activarPanel shows the wheel and board, restores saved progress from the hall row, and on the
 * host rolls the random quesitos. Each quesito effect reveals or hides a letter through
 * panelScript, then actualizarQuesos re-labels +Consonante and +Vocal by what is left hidden. Wild
 * counters are NetworkVariables set by the server RPC and counted down by gastarTurnoWild once per
 * result, which also saves progress through hall.
 */
using System.Collections.Generic;
using MLAPI;
using MLAPI.Messaging;
using MLAPI.NetworkVariable;
using MLAPI.Transports.PhotonRealtime;
using TMPro;
using UnityEngine;

//Script principal: la sala, el comienzo de la partida, los efectos de los quesos y las wilds
public class inicialScript : NetworkBehaviour
{
    /// <summary>
    /// The elapsed-time format: 3725 seconds shows as "01:02:05".
    /// </summary>
    public static string TIEMPO_FORMATO = @"hh\:mm\:ss";
    public static int salaNumCharMax = 5;
    public static string SALAPERMITIDOS = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
    // Orden de las wilds en pulsarWildServerRpc
    private static string WILDS = "PQRBN";

    /// <summary>
    /// Any client may read and write these variables, not only the server.
    /// </summary>
    private static NetworkVariableSettings permisos = new NetworkVariableSettings
    {
        ReadPermission = NetworkVariablePermission.Everyone,
        WritePermission = NetworkVariablePermission.Everyone
    };

    public enum ModosJuego { Offline, Classic }

    public hallScript hall;
    public panelScript panel;
    public indicadorScript indicador;
    public botonGenericScript botonStart;
    public botonScript botonCarga;
    public GameObject ruleta;
    public TMP_Text textoSalaNumUsuarios;
    public TMP_Text salaTexto;
    public TMP_Text textoTiempo;
    public TMP_Text pistaTexto;
    public AudioSource sonidoChat;
    public AudioSource[] randomSonidoPublico;
    public AudioSource sonidoLoopJugando;
    public MeshRenderer botonHallChatRenderer;
    public Material botonHallChatMaterial;
    public Material botonHallChatActivoMaterial;
    public PhotonRealtimeTransport photonTransp;

    [HideInInspector]
    public string usuarioName = "";
    [HideInInspector]
    public string salaNombre = "";
    [HideInInspector]
    public UsuarioNetworkScript usuario;
    [HideInInspector]
    public List<UsuarioNetworkScript> usuarios = new List<UsuarioNetworkScript>();
    [HideInInspector]
    public int salaNumUsuariosReady;
    [HideInInspector]
    public ModosJuego modoJuego;
    [HideInInspector]
    public int primerClick;
    // Segundos de partida; -1 para el reloj
    [HideInInspector]
    public double TiempoPanel = -1;

    /// <summary>
    /// Set by the host when all users are ready, so the game starts only once.
    /// </summary>
    public NetworkVariableBool empezado = new NetworkVariableBool(permisos, false);
    /// <summary>
    /// wildP counts P wilds used; wildQ, wildR and wildB hold turns left; wildN adds up its turns.
    /// </summary>
    public NetworkVariableInt wildP = new NetworkVariableInt(permisos, 0);
    public NetworkVariableInt wildQ = new NetworkVariableInt(permisos, 0);
    public NetworkVariableInt wildR = new NetworkVariableInt(permisos, 0);
    public NetworkVariableInt wildB = new NetworkVariableInt(permisos, 0);
    public NetworkVariableInt wildN = new NetworkVariableInt(permisos, 0);
    /// <summary>
    /// The letters revealed as clues, in the order they were revealed.
    /// </summary>
    public NetworkVariableString wildPistas = new NetworkVariableString(permisos, "");

    void Update()
    {
        // The clock runs only while TiempoPanel is 0 or more and stops by itself once the panel is
        // solved.
        if (TiempoPanel >= 0 && !panel.resuelto())
        {
            TiempoPanel += Time.deltaTime;
            textoTiempo.text = System.TimeSpan.FromSeconds(TiempoPanel).ToString(TIEMPO_FORMATO);
        }
    }

    public void Setup(string id, string usuarioPanel, string pista, string textoPanel)
    {
        // The board is loaded first, then wilds and clock are cleared; TiempoPanel -1 keeps the
        // clock stopped until activarPanel sets it to 0.
        panel.setPanel(textoPanel);
        pistaTexto.text = pista;
        wildP.Value = 0;
        wildQ.Value = 0;
        wildR.Value = 0;
        wildB.Value = 0;
        wildN.Value = 0;
        wildPistas.Value = "";
        TiempoPanel = -1;
        hall.setupNuevo(usuarioPanel, id);
        hall.reActivar();
    }

    public void pulsarHall()
    {
        // Clears the chat highlight on the hall button.
        botonHallChatRenderer.material = botonHallChatMaterial;
        hall.reActivar();
    }

    public void pulsarStart()
    {
        // Acts only while the start collider is enabled; each press flips the ready flag, so a
        // second press takes it back.
        if (botonStart.col.enabled)
        {
            botonStart.activarCarga();
            usuario.imReady.Value = !usuario.imReady.Value;
        }
    }

    public bool estaEnEstaSala(string nombre)
    {
        // Matches on the networked user name of each user in the room.
        foreach (UsuarioNetworkScript u in usuarios)
        {
            if (u.nombreUsuario.Value == nombre)
            {
                return true;
            }
        }
        return false;
    }

    public void actualizarTextoSala()
    {
        // Shows, for example, "LISTOS: 2/3".
        textoSalaNumUsuarios.text = "LISTOS: " + salaNumUsuariosReady + "/" + usuarios.Count;
        textoSalaNumUsuarios.color = new Color(0f, 0.75f, 0f);
    }

    public void onImReadyChanged(bool previo, bool nuevo)
    {
        // Recounts every user rather than using previo and nuevo, so the total stays right however
        // many flags changed.
        salaNumUsuariosReady = 0;
        foreach (UsuarioNetworkScript u in usuarios)
        {
            if (u.imReady.Value)
            {
                salaNumUsuariosReady++;
            }
        }
        actualizarTextoSala();
        // The Count > 0 check keeps an empty room (0 of 0 ready) from starting.
        if (IsHost && !empezado.Value && usuarios.Count > 0 && salaNumUsuariosReady == usuarios.Count)
        {
            empezado.Value = true;
            empezarClientRpc();
        }
    }

    [ClientRpc]
    public void empezarClientRpc()
    {
        activarPanel();
    }

    public void activarPanel()
    {
        ruleta.SetActive(true);
        panel.gameObject.SetActive(true);
        botonStart.activarCarga(true, false);

        // Progreso de la sala si ya se había empezado
        filaScript fila = hall.encontrarFilaPresenteAunqueNoEstes(salaNombre);
        // fila is null when the room has no saved progress.
        if (fila != null)
        {
            // Guessed letters are revealed as guesses, so they count again; clue letters are
            // revealed as clues, so they do not.
            foreach (char letra in fila.VocalesAdivinadas + fila.ConsonantesAdivinadas)
            {
                panel.revelar(letra.ToString(), false);
            }
            foreach (char letra in fila.WildsPistas)
            {
                panel.revelar(letra.ToString(), true);
            }
        }
        if (IsHost)
        {
            // The host copies the saved wild counters into the network variables.
            if (fila != null)
            {
                wildP.Value = fila.wildP;
                wildQ.Value = fila.wildQ;
                wildR.Value = fila.wildR;
                wildB.Value = fila.wildB;
                wildN.Value = fila.wildN;
                wildPistas.Value = fila.WildsPistas;
            }
            // Only the host rolls the random quesitos.
            indicador.asignarQuesosRandom(indicador.generarRandoms());
        }
        actualizarQuesos();
        // Q and B effects are applied again whenever their counters are still positive at this
        // point.
        if (wildQ.Value > 0)
        {
            indicador.ocultarIDQuesos();
        }
        if (wildB.Value > 0)
        {
            indicador.ponerBuenosQuesos();
        }

        sonidoLoopJugando.Play();
        // The clock starts from 0.
        TiempoPanel = 0;
        // The host passes 1 and no row; a client passes 0 and the row it found.
        hall.pulsarRegistrarPartida((byte)(IsHost ? 1 : 0), IsHost ? null : fila, true);
    }

    public void pulsarMasConsonante()
    {
        revelarAlAzar(false);
    }

    public void pulsarMasVocal()
    {
        revelarAlAzar(true);
    }

    public void pulsarComodin()
    {
        revelarAlAzar(null);
    }

    public void pulsarMenosConsonante()
    {
        ocultarAlAzar(panel.consonantesAdivinadas);
    }

    public void pulsarMenosVocal()
    {
        ocultarAlAzar(panel.vocalesAdivinadas);
    }

    private void revelarAlAzar(bool? vocales)
    {
        // Each distinct hidden letter is equally likely, since Random.Range with ints excludes its
        // maximum.
        List<string> ocultas = panel.letrasOcultas(vocales);
        if (ocultas.Count > 0)
        {
            // Revealed as a guess, so it is added to the guessed letters.
            panel.revelar(ocultas[Random.Range(0, ocultas.Count)], false);
            actualizarQuesos();
        }
        // The spin button is enabled again even when no letter was left to reveal.
        botonCarga.Habilitado = true;
    }

    private void ocultarAlAzar(string adivinadas)
    {
        if (adivinadas.Length > 0)
        {
            // Any guessed letter can be picked, and ocultar blanks every cell that shows it.
            panel.ocultar(adivinadas[Random.Range(0, adivinadas.Length)].ToString());
            actualizarQuesos();
        }
    }

    // Los +Consonante pasan a +Vocal cuando no queda consonante oculta, y al revés
    private void actualizarQuesos()
    {
        // Both types are restored before one is swapped, so a swap from an earlier call never
        // lingers: with no hidden consonant left (1), the +Consonante quesitos become +Vocal.
        indicador.restaurarQuesos(quesitoScript.TiposQueso.MasConsonante);
        indicador.restaurarQuesos(quesitoScript.TiposQueso.MasVocal);
        if (panel.vocalesOConsonantesAdivinadas == 1)
        {
            indicador.cambiarQuesos(quesitoScript.TiposQueso.MasConsonante, quesitoScript.TiposQueso.MasVocal);
        }
        else if (panel.vocalesOConsonantesAdivinadas == 2)
        {
            indicador.cambiarQuesos(quesitoScript.TiposQueso.MasVocal, quesitoScript.TiposQueso.MasConsonante);
        }
        // Shows changes that the quesitos held back while their display was delayed.
        indicador.activarCambioQuesos();
    }

    // tipo: 0..4 para P, Q, R, B, N; -1 una al azar. turnos: -1 son 3
    [ServerRpc(RequireOwnership = false)]
    public void pulsarWildServerRpc(int tipo, int turnos)
    {
        if (tipo < 0)
        {
            // Random.Range(0, 5) gives an index from 0 to 4.
            tipo = Random.Range(0, WILDS.Length);
        }
        if (turnos < 0)
        {
            turnos = 3;
        }
        // Adds the wild's letter to the indicator's result text.
        indicador.textoDeteccion.text += " " + WILDS[tipo];

        if (WILDS[tipo] == 'P')
        {
            List<string> ocultas = panel.letrasOcultas(null);
            if (ocultas.Count > 0)
            {
                string letra = ocultas[Random.Range(0, ocultas.Count)];
                // A P wild reveals one hidden letter of either kind as a clue and records it in
                // wildPistas; wildP grows even when nothing was left to reveal.
                panel.revelar(letra, true);
                wildPistas.Value += letra;
                actualizarQuesos();
            }
            wildP.Value++;
        }
        else if (WILDS[tipo] == 'Q')
        {
            // Q, R and B set their turns rather than add to them, while N adds: two N wilds of 3
            // turns leave 6.
            wildQ.Value = turnos;
            indicador.ocultarIDQuesos();
        }
        else if (WILDS[tipo] == 'R')
        {
            wildR.Value = turnos;
        }
        else if (WILDS[tipo] == 'B')
        {
            wildB.Value = turnos;
            indicador.ponerBuenosQuesos();
        }
        else
        {
            wildN.Value += turnos;
        }
    }

    // Una vez por resultado: gasta un turno de Q, R y B y guarda el progreso
    public void gastarTurnoWild()
    {
        if (wildQ.Value > 0)
        {
            wildQ.Value--;
            if (wildQ.Value == 0)
            {
                // The quesito labels come back only when the last Q turn is spent.
                indicador.restaurarIDQuesos();
            }
        }
        if (wildR.Value > 0)
        {
            wildR.Value--;
            if (IsHost)
            {
                // While R turns remain, the host rerolls the random quesitos after each result.
                indicador.asignarQuesosRandom(indicador.generarRandoms());
                indicador.activarCambioQuesos();
            }
        }
        if (wildB.Value > 0)
        {
            wildB.Value--;
            if (wildB.Value == 0)
            {
                // The good quesitos are removed when the last B turn is spent.
                indicador.desponerBuenosQuesos();
            }
        }

        // A solved panel disables spinning, stops the clock and saves with 2; otherwise the
        // progress is saved with 1.
        if (panel.resuelto())
        {
            botonCarga.Habilitado = false;
            TiempoPanel = -1;
            hall.pulsarRegistrarPartida(2, null, true);
        }
        else
        {
            hall.pulsarRegistrarPartida(1, null, false);
        }
    }

    public void pulsarKillUsuario()
    {
        if (usuario != null)
        {
            // The user is marked before the connection stops.
            usuario.yaDisparado = true;
        }
        if (IsHost)
        {
            // The host stops hosting and a client disconnects, according to its role.
            NetworkManager.Singleton.StopHost();
        }
        else
        {
            NetworkManager.Singleton.StopClient();
        }
        usuario = null;
        salaNumUsuariosReady = 0;
        textoSalaNumUsuarios.text = "DESCONECTADO";
        textoSalaNumUsuarios.color = new Color(0.75f, 0f, 0f);
        TiempoPanel = -1;
    }

    public void onDesconectado(ulong clientId)
    {
        textoSalaNumUsuarios.text = "CONEXIÓN PERDIDA";
        textoSalaNumUsuarios.color = new Color(0.75f, 0f, 0f);
    }
}
