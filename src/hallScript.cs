/*
 * Drives the hall panel: it downloads the panel's recorded games into rows, ranks them, relays
 * chat through server and client RPCs, and posts game results to a second endpoint. A refresh
 * requested together with a connection sets estadoHOF to -1, and the finished download moves it to
 * 1. Update then reuses or invents a room name and starts hosting. The filas list, whose index 0
 * is a status placeholder, is the shared state read by room lookup, registration and connection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using MLAPI;
using MLAPI.Messaging;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class hallScript : NetworkBehaviour
{
    public Text creadorPanelTexto;
    private string creadorPanel;
    public Text panelIDTexto;
    private string panelID;
    public GameObject contenidoHOF;
    public GameObject panelHall;
    public GameObject filaPrefab;
    private filaScript filaHost;
    public filaScript filaActual = null;
    public string registrarPartidasURL;
    public string obtenerPartidasURL;
    /// <summary>
    /// 0 means idle, -1 waiting for a refresh that should also connect, and 1 refresh done with the
    /// connection due in Update.
    /// </summary>
    private int estadoHOF = 0;
    /// <summary>
    /// Rank counter built while reading rows; it ends as the number of scored rows minus those that
    /// tie the previous scored row.
    /// </summary>
    private int cantidadWinsPanel = 0;
    public static string FORMATO_FECHA = "yyyy-MM-dd HH:mm:ss";
    private List<filaScript> filas = new List<filaScript>();
    /// <summary>
    /// Rows whose user equals the local user name; they are searched for an owned unfinished room
    /// when connecting and for room membership.
    /// </summary>
    private List<filaScript> filasEnLasQueAparezco = new List<filaScript>();

    [HideInInspector]
    public StringBuilder chats = new StringBuilder();
    /// <summary>
    /// Any occurrence of this character in received names or messages is wrapped in noparse tags so
    /// TextMeshPro rich text shows it literally. Typed messages containing it are refused.
    /// </summary>
    public static string CHAT_NOPERMITIDO = "<";
    public Text salaTexto;
    public Text usuarioTexto;
    public TMP_InputField campoChat;
    public InputField escribirChatInput;
    public Button enviarBoton;
    public Button refrescarHOFBoton;
    public Button atrasBoton;
    public inicialScript init;

    public void pulsarAtras()
    {
        init.primerClick = -1;
        panelHall.SetActive(false);
    }

    public void reActivar()
    {
        init.primerClick = 2;
        panelHall.SetActive(true);
        campoChat.text = chats.ToString();
        salaTexto.text = "Sala: " + init.salaNombre;
    }

    public void setupNuevo(string creaPan, string panID)
    {
        estadoHOF = 0;
        creadorPanel = creaPan;
        creadorPanelTexto.text = "Creador: " + creadorPanel;
        panelID = panID;
        panelIDTexto.text = "Panel ID: " + panelID;
        pulsarRefrescarHOF(true);
        chats.Clear();
        campoChat.text = "";
        usuarioTexto.text = "Usuario: " + init.usuarioName;
    }

    public void pulsarRefrescarHOF()
    {
        pulsarRefrescarHOF(false);
    }

    public void pulsarRefrescarHOF(bool conectarTambien)
    {
        StartCoroutine(obtenerPartidas(creadorPanel, panelID));
        if (conectarTambien)
        {
            // StartCoroutine runs the download up to its first yield before returning, so this
            // flag is set before any response can reach the check at the end of obtenerPartidas.
            estadoHOF = -1;
        }
    }

    /// <summary>
    /// Ownership is not required, so any client can send; the server only rebroadcasts the message
    /// to every client.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void enviarChatServerRpc(string usuario, string mensaje, modoChat modo)
    {
        enviarChatClientRpc(usuario, mensaje, modo);
    }

    [ClientRpc]
    public void enviarChatClientRpc(string usuario, string mensaje, modoChat modo)
    {
        // Escaping happens on each receiver, so text from any sender is shown literally.
        usuario = textoLiteral(usuario);
        mensaje = textoLiteral(mensaje);
        if (modo == modoChat.Normal)
        {
            chats.AppendLine("<color=#808080>(" + System.DateTime.Now.ToString("HH:mm") + ")</color> <b>[" + usuario + "]</b> " + mensaje);
        }
        else if (modo == modoChat.Conexion)
        {
            chats.AppendLine("<color=#00FF00>(" + System.DateTime.Now.ToString("HH:mm") + ") <b>[" + usuario + "]</b> " + mensaje + "</color>");
        }
        else if (modo == modoChat.Desconexion)
        {
            chats.AppendLine("<color=#FF0000>(" + System.DateTime.Now.ToString("HH:mm") + ") <b>[" + usuario + "]</b> " + mensaje + "</color>");
        }
        // When the chat field is hidden, the hall chat button switches material instead to mark
        // unread messages. The sound plays in both cases.
        if (campoChat.gameObject.activeInHierarchy)
        {
            campoChat.text = chats.ToString();
        }
        else
        {
            init.botonHallChatRenderer.material = init.botonHallChatActivoMaterial;
        }
        init.sonidoChat.Play();
    }

    public enum modoChat
    {
        Normal,
        Conexion,
        Desconexion,
    }

    private static string textoLiteral(string texto)
    {
        if (string.IsNullOrEmpty(texto))
        {
            return texto;
        }
        return texto.Replace(CHAT_NOPERMITIDO, "<noparse>" + CHAT_NOPERMITIDO + "</noparse>");
    }

    private IEnumerator obtenerPartidas(string usuarioPanel, string panelID)
    {
        // Old rows are destroyed and every cached reference is cleared before the request, so
        // stale rows are never matched while waiting. Index 0 is a placeholder that stays in filas
        // as status text.
        foreach (filaScript fs in filas)
        {
            Destroy(fs.gameObject);
        }
        filas.Clear();
        filasEnLasQueAparezco.Clear();
        filaHost = null;
        filaActual = null;
        cantidadWinsPanel = 0;
        filas.Add(Instantiate(filaPrefab, contenidoHOF.transform).GetComponent<filaScript>());
        filas[0].Usuario = "Obteniendo partidas...";
        WWWForm form = new WWWForm();
        form.AddField("secretoKey", loginScript.secretoKey);
        form.AddField("usuario_panel", usuarioPanel);
        form.AddField("panel_ID", panelID);
        using (UnityWebRequest www = UnityWebRequest.Post(obtenerPartidasURL, form))
        {
            yield return www.SendWebRequest();

            if (www.error != null)
            {
                filas[0].usuarioTexto.color = new Color(0.75f, 0, 0);
                filas[0].Usuario = "Error obteniendo partidas: " + www.error;
            }
            else
            {
                // The response is split on '¬' and the first and last pieces are skipped, so only
                // pieces lying between two separators are records. Each record's fields are split
                // on '|'.
                string[] allPartidas = www.downloadHandler.text.Split('¬');
                string lastPuntos = "-1";
                for (int j = 1; j < allPartidas.Length - 1; j++)
                {
                    string[] infoCadaPartida = allPartidas[j].Split('|');
                    filas.Add(Instantiate(filaPrefab, contenidoHOF.transform).GetComponent<filaScript>());
                    // Ranking follows the server's order. A row that repeats the last nonzero
                    // score undoes its increment and shares the position, so scores 150, 150, 120
                    // give positions 1, 1, 2. Rows scored "0" add nothing and never update
                    // lastPuntos.
                    cantidadWinsPanel += filas[filas.Count - 1].setFila(infoCadaPartida);
                    if (lastPuntos.Equals(filas[filas.Count - 1].Puntos))
                    {
                        cantidadWinsPanel--;
                    }
                    else if (!filas[filas.Count - 1].Puntos.Equals("0"))
                    {
                        lastPuntos = filas[filas.Count - 1].Puntos;
                    }
                    if (filas[filas.Count - 1].Usuario.Equals(init.usuarioName))
                    {
                        filasEnLasQueAparezco.Add(filas[filas.Count - 1]);
                    }
                    if (filas[filas.Count - 1].Sala != null && filas[filas.Count - 1].Sala.Equals(init.salaNombre) && filas[filas.Count - 1].Usuario.Equals(init.usuarioName))
                    {
                        filaActual = filas[filas.Count - 1];

                    }
                    // Rows whose elapsed-time text is empty, because setFila leaves it untouched
                    // for games without an end time, stay in filas for lookups but are hidden.
                    if (filas[filas.Count - 1].tiempoEmpleadoTexto.text.Equals(""))
                    {
                        filas[filas.Count - 1].gameObject.SetActive(false);
                    }
                    else
                    {
                        filas[filas.Count - 1].posicionTexto.text = "" + cantidadWinsPanel;
                    }
                }
                // The placeholder becomes a message when no row scored, and is hidden otherwise.
                if (cantidadWinsPanel < 1)
                {
                    filas[0].usuarioTexto.color = Color.black;
                    filas[0].Usuario = "No hay partidas finalizadas";
                }
                else
                {
                    filas[0].gameObject.SetActive(false);
                }
                // Only a refresh requested with a connection advances the state. A failed download
                // leaves it at -1, so no connection follows.
                if (estadoHOF == -1)
                {
                    estadoHOF = 1;
                }
            }
        }
    }

    public void pulsarRegistrarPartida(byte modoGuardado, filaScript filaAlmacenar, bool obtenerPartidasTb)
    {
        // Mode 0 may be sent by any peer, and higher modes only by the host.
        if (modoGuardado == 0 || (modoGuardado > 0 && NetworkManager.Singleton.IsHost))
        {
            StartCoroutine(registrarPartida(modoGuardado, filaAlmacenar, obtenerPartidasTb));
        }
    }

    private IEnumerator registrarPartida(byte modoGuardado, filaScript filaAlmacenar, bool obtenerPartidasTb)
    {
        WWWForm form = new WWWForm();
        form.AddField("secretoKey", loginScript.secretoKey);
        form.AddField("modoGuardado", modoGuardado);
        form.AddField("usuario_panel", creadorPanel);
        form.AddField("panel_ID", panelID);
        form.AddField("usuario_main", init.usuarioName);
        form.AddField("sala", init.salaNombre);
        form.AddField("sala_propietario", NetworkManager.Singleton.IsHost ? 1 : 0);
        System.DateTime di = System.DateTime.Now;
        System.Text.StringBuilder companeros = new System.Text.StringBuilder();
        // Starting from now, the earliest start time among rows of the current room becomes the
        // room's start time. Every user of those rows is appended followed by a comma.
        for (int j = 1; j < filas.Count; j++)
        {
            if (filas[j].Sala != null && filas[j].Sala.Equals(init.salaNombre))
            {
                // ParseExact throws if a row's start date does not match FORMATO_FECHA.
                System.DateTime tiempoIni = System.DateTime.ParseExact(filas[j].FechaInicio, FORMATO_FECHA, System.Globalization.CultureInfo.InvariantCulture);
                if (tiempoIni < di)
                {
                    di = tiempoIni;
                }
                companeros.Append(filas[j].Usuario);
                companeros.Append(",");
            }
        }
        init.TiempoPanel = (System.DateTime.Now - di).TotalSeconds;
        form.AddField("tiempo_inicio", di.ToString(FORMATO_FECHA, System.Globalization.CultureInfo.InvariantCulture));
        // Modes above 0 send the live state from init, and mode 2 adds companions, end time and
        // score terms. Mode 0 copies the stored values of filaAlmacenar instead.
        if (modoGuardado > 0)
        {
            form.AddField("vocales_adivinadas", init.panel.vocalesAdivinadas);
            form.AddField("consonantes_adivinadas", init.panel.consonantesAdivinadas);
            System.Text.StringBuilder wilds = new System.Text.StringBuilder();
            wilds.Append(init.wildP.Value);
            wilds.Append(",");
            wilds.Append(init.wildQ.Value);
            wilds.Append(",");
            wilds.Append(init.wildR.Value);
            wilds.Append(",");
            wilds.Append(init.wildB.Value);
            wilds.Append(",");
            wilds.Append(init.wildN.Value);
            form.AddField("wilds", wilds.ToString());
            form.AddField("wilds_pistas", init.wildPistas.Value);
            if (modoGuardado == 2)
            {
                form.AddField("companeros", companeros.ToString());
                form.AddField("tiempo_fin", System.DateTime.Now.ToString(FORMATO_FECHA, System.Globalization.CultureInfo.InvariantCulture));
                // If the local user already appears among the room's rows, puntos_tiempo is sent
                // as -1 with no companion term. Otherwise the square roots of the minutes since
                // filaActual's start and of the companion count are sent, which needs filaActual
                // to be set.
                if (companeros.ToString().Contains(init.usuarioName))
                {
                    form.AddField("puntos_tiempo", "-1");
                }
                else
                {
                    form.AddField("puntos_tiempo", System.Math.Sqrt((filaScript.calcularTiempoTrascurrido(filaActual.FechaInicio).TotalSeconds) / 60.0).ToString());
                    form.AddField("puntos_companero", System.Math.Sqrt(companeros.ToString().Split(filaScript.separadorCompaneros, System.StringSplitOptions.RemoveEmptyEntries).Length).ToString());
                }
            }
        }
        else if (modoGuardado == 0 && filaAlmacenar != null)
        {
            form.AddField("vocales_adivinadas", filaAlmacenar.VocalesAdivinadas);
            form.AddField("consonantes_adivinadas", filaAlmacenar.ConsonantesAdivinadas);
            form.AddField("wilds", filaAlmacenar.Wilds);
            form.AddField("wilds_pistas", filaAlmacenar.WildsPistas);
        }
        using (UnityWebRequest www = UnityWebRequest.Post(registrarPartidasURL, form))
        {
            yield return www.SendWebRequest();

            // On failure a notice is appended to the chat buffer and the same request starts again
            // after five seconds, with no limit on attempts.
            if (www.error != null)
            {
                chats.AppendLine("<color=#FF0000>Error registrando la partida, reintentando...</color>");
                yield return new WaitForSeconds(5);
                StartCoroutine(registrarPartida(modoGuardado, filaAlmacenar, obtenerPartidasTb));
            }
            else if (obtenerPartidasTb)
            {
                pulsarRefrescarHOF();
            }
        }
    }

    public void pulsarEnviarChat(bool softPulsado)
    {
        if (!escribirChatInput.text.Equals(""))
        {
            // With softPulsado false, the message is sent only in a frame where the Submit button
            // went down.
            if (!softPulsado && !Input.GetButtonDown("Submit"))
            {
                return;
            }
            if (escribirChatInput.text.Contains(CHAT_NOPERMITIDO))
            {
                chats.AppendLine("<color=#FF0000><b>¡CONTIENE CARACTERES NO PERMITIDOS!</b></color>");
                campoChat.text = chats.ToString();
            }
            else if (init.usuario != null)
            {
                // The name sent is the networked name of the local player's object, not the login
                // name.
                enviarChatServerRpc(init.usuario.nombreUsuario.Value, escribirChatInput.text, modoChat.Normal);
            }
            else
            {
                chats.AppendLine("<color=#FF0000><b>¡NO ESTÁS CONECTADO!</b></color>");
                campoChat.text = chats.ToString();
            }
            escribirChatInput.text = "";
            escribirChatInput.ActivateInputField();
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Connecting from Update waits until the download coroutine has finished filling the rows.
        if (estadoHOF == 1)
        {
            generarSalaYConectar();
            estadoHOF = 0;
        }
    }

    public void generarSalaYConectar()
    {
        init.textoSalaNumUsuarios.text = "CONECTANDO...";
        init.textoSalaNumUsuarios.color = Color.yellow;
        init.salaNombre = "";
        // The first unfinished room owned by the local user is reused; otherwise a filaHost that
        // is already set keeps its room.
        if (filaHost == null && filas.Count > 0)
        {
            foreach (filaScript fs in filasEnLasQueAparezco)
            {
                if (fs.SalaPropietario && fs.FechaFin.Equals(""))
                {
                    filaHost = fs;
                    init.salaNombre = filaHost.Sala;
                    break;
                }
            }
        }
        else
        {
            init.salaNombre = filaHost.Sala;
        }
        // Names of salaNumCharMax characters from SALAPERMITIDOS are drawn until no row has that
        // room. The generator is reseeded from the clock on every try.
        while (init.salaNombre.Equals(""))
        {
            Random.InitState((int)System.DateTime.Now.Ticks);
            char[] caracteres = new char[inicialScript.salaNumCharMax];
            for (int i = 0; i < caracteres.Length; i++)
            {
                caracteres[i] = inicialScript.SALAPERMITIDOS[Random.Range(0, inicialScript.SALAPERMITIDOS.Length)];
            }
            init.salaNombre = new string(caracteres);
            foreach (filaScript fs in filas)
            {
                if (fs.Sala != null && fs.Sala.Equals(init.salaNombre))
                {
                    init.salaNombre = "";
                    break;
                }
            }
        }
        // The transport room name joins panel creator, panel ID and room, so equal room names on
        // different panels stay distinct.
        init.photonTransp.RoomName = creadorPanel + "_" + panelID + "_" + init.salaNombre;
        init.salaTexto.text = "Sala: " + init.photonTransp.RoomName;
        salaTexto.text = "Sala: " + init.salaNombre;
        NetworkManager.Singleton.StartHost();
        NetworkManager.Singleton.OnClientDisconnectCallback += init.onDesconectado;
    }

    /// <summary>
    /// Returns the local user's row in that room and also stores it in filaActual. Failing that, it
    /// returns the last row of the room, or null.
    /// </summary>
    public filaScript encontrarFilaPresenteAunqueNoEstes(string sala)
    {
        filaScript fs = null;
        foreach (filaScript filIter in filas)
        {
            if (filIter.Sala != null && filIter.Sala.Equals(sala))
            {
                fs = filIter;
                if (filIter.Usuario.Equals(init.usuarioName))
                {
                    filaActual = filIter;
                    return filaActual;
                }
            }
        }
        return fs;
    }

    /// <summary>
    /// Checks only the local user's rows, so it tells whether this user has a recorded game in the
    /// room.
    /// </summary>
    public bool estoyEnEstaSala(string sala)
    {
        foreach (filaScript filIter in filasEnLasQueAparezco)
        {
            if (filIter.Sala != null && filIter.Sala.Equals(sala))
            {
                return true;
            }
        }
        return false;
    }
}
