// The engine's part that a Unity scene file would hold: the objects, their scripts and the
// inspector fields, built in code. Art and sound are blank placeholders.
using System;
using System.Linq;
using System.Reflection;
using MLAPI;
using MLAPI.Transports.PhotonRealtime;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the whole scene in code before the first frame. Each screen gets a root object and its
/// script; rellenar then turns the script's public widget and art fields into child objects, and
/// construir sets the cross references between scripts directly. Motor.reiniciar runs first, so
/// every call starts from an empty world. Service URLs are the given base plus "/" plus the
/// endpoint name. Objects created inactive stay hidden until game code turns them on. The wheel's
/// pointer is handled by sensorScript below, which turns the wheel's rotation into trigger messages
/// for the indicator.
/// </summary>
public static class Escena
{
    /// <summary>
    /// 4 × 14 = 56 cells on the board; the same product is the character limit for a custom panel's
    /// text.
    /// </summary>
    public const int FILAS = 4, COLUMNAS = 14;

    static GameObject objeto(string nombre, GameObject padre, bool activo = true)
    {
        GameObject g = new GameObject(nombre);
        // An object made inactive, or placed under an inactive parent, is not active in the
        // hierarchy, so Consola prints none of its texts.
        g.SetActive(activo);
        if (padre != null) { g.transform.parent = padre.transform; }
        return g;
    }

    // Fills the script's empty widget and art fields (only those named in 'solo', if given) with
    // objects named after the field.
    static void rellenar(Component script, GameObject padre, string solo = null)
    {
        // Only public instance fields are filled; fields already set are skipped, so two calls on
        // one script fill each field once, with the first call's 'solo' list deciding which
        // widgets go under the first parent.
        foreach (FieldInfo f in script.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            Type t = f.FieldType;
            // 'solo' is split on single spaces, and the names must match field names exactly.
            if (f.GetValue(script) != null || (solo != null && !solo.Split(' ').Contains(f.Name))) { continue; }
            if (t == typeof(Sprite) || t == typeof(Material))
            {
                // Art objects are created with their default constructor and only named after
                // their field, so a dropdown option image prints that field name.
                UnityEngine.Object arte = (UnityEngine.Object)Activator.CreateInstance(t);
                arte.name = f.Name;
                f.SetValue(script, arte);
            }
            else if (typeof(Graphic).IsAssignableFrom(t) || typeof(Selectable).IsAssignableFrom(t))
            {
                // Each widget gets its own object named after the field; this is the name that
                // Consola prints and that commands address, such as "usuarioField.text ana".
                GameObject g = objeto(f.Name, padre);
                Component widget = g.AddComponent(t);
                if (widget is Button)
                {
                    g.AddComponent<Image>();
                    // The button's label child has the same name as the button, so a command to
                    // that name reaches the button's components before the label's Text. The label
                    // is the field name without "Button" or "Boton": entrarPPButton reads
                    // "entrarPP".
                    objeto(f.Name, g).AddComponent<Text>().text = f.Name.Replace("Button", "").Replace("Boton", "");
                }
                else if (widget is InputField campo)
                {
                    // The placeholder Text is a child named "placeholder" under the field's
                    // object.
                    campo.placeholder = objeto("placeholder", g).AddComponent<Text>();
                }
                f.SetValue(script, widget);
            }
        }
    }

    static AudioSource sonido(GameObject g, float duracion)
    {
        AudioSource a = g.AddComponent<AudioSource>();
        // The clip carries only a name and a length in seconds and holds no sound data.
        a.clip = new AudioClip { name = "sonido", length = duracion };
        return a;
    }

    public static void construir(string urlServidor)
    {
        Motor.reiniciar();
        // Without JUEGO_VERSION the game reports "1.0".
        Application.version = Environment.GetEnvironmentVariable("JUEGO_VERSION") ?? "1.0";

        // Login and panel screens
        GameObject login = objeto("login", null);
        loginScript ls = login.AddComponent<loginScript>();
        ls.panelLogin = objeto("panelLogin", login);
        ls.panelPersonalizado = objeto("panelPersonalizado", login, false);
        // These widgets go under the inactive custom-panel screen and stay hidden until it is
        // shown.
        rellenar(ls, ls.panelPersonalizado, "panelIDDropdown panelIDPPField usuarioDropdown usuFavoritoToggle estadoPP pistaPPField panelPPField panelIDRegistrarPPField visibilidadToggle entrarPPButton registrarPPButton");
        // Every login field still unset is placed under panelLogin.
        rellenar(ls, ls.panelLogin);
        ls.usuarioLabel.text = "Usuario:";
        ls.passwordLabel.text = "Contraseña:";
        ls.usuarioField.characterLimit = 20;
        ls.passwordField.characterLimit = 20;
        ls.passwordField.contentType = InputField.ContentType.Password;
        // A custom panel's text can be at most 56 characters, one per board cell.
        ls.panelPPField.characterLimit = FILAS * COLUMNAS;
        ls.classicButton.interactable = false;
        ls.visibilidadToggle.isOn = true;
        ls.usuarioPanelDiario = "diario";
        foreach (string url in "recuperarUsuario cambiarContrasena registrarUsuarios obtenerUsuarios registrarPaneles obtenerPaneles actualizar comprobarActualizacion resetearPartidas eliminarPanel".Split(' '))
        {
            // Each name plus "URL" must match a public field of loginScript; for example,
            // obtenerPanelesURL becomes the base plus "/obtenerPaneles".
            typeof(loginScript).GetField(url + "URL").SetValue(ls, urlServidor + "/" + url);
        }
        // The changed value is discarded and the loginScript handler is called with no arguments.
        ls.usuarioDropdown.onValueChanged.AddListener(v => ls.usuarioDropdownCambiado());
        ls.panelIDDropdown.onValueChanged.AddListener(v => ls.panelDropdownCambiado());
        ls.usuFavoritoToggle.onValueChanged.AddListener(v => ls.usuFavoritoToggleCambiado());

        // Hall of fame and chat; its rows come from filaPrefab, kept out of the scene
        GameObject hall = objeto("hall", null);
        hallScript hs = hall.AddComponent<hallScript>();
        hs.panelHall = objeto("panelHall", hall, false);
        hs.contenidoHOF = objeto("contenidoHOF", hs.panelHall);
        rellenar(hs, hs.panelHall);
        hs.registrarPartidasURL = urlServidor + "/registrarPartidas";
        hs.obtenerPartidasURL = urlServidor + "/obtenerPartidas";
        // The row prefab is an inactive root of its own, so neither it nor its filaScript widgets
        // are ever printed.
        hs.filaPrefab = objeto("filaPrefab", null, false);
        rellenar(hs.filaPrefab.AddComponent<filaScript>(), hs.filaPrefab);

        // The main controller, on the button that opens the hall
        GameObject botonCamHall = objeto("botonCamHall", null);
        inicialScript init = botonCamHall.AddComponent<inicialScript>();
        rellenar(init, botonCamHall);
        init.hall = hs;
        hs.init = init;
        // The login and hall scripts share the same main controller.
        ls.init = init;
        init.botonHallChatRenderer = botonCamHall.AddComponent<MeshRenderer>();
        // The hall button starts with the plain material, which pulsarHall also restores.
        init.botonHallChatRenderer.material = init.botonHallChatMaterial;
        init.sonidoChat = sonido(botonCamHall, 1);
        init.sonidoLoopJugando = sonido(botonCamHall, 30);
        // Two crowd sounds, 2 and 3 seconds long.
        init.randomSonidoPublico = new[] { sonido(botonCamHall, 2), sonido(botonCamHall, 3) };

        // The wheel: its quesitos evenly round it, the pointer at angle 0
        GameObject ruleta = objeto("ruleta", null, false);
        Rigidbody cuerpo = ruleta.AddComponent<Rigidbody>();
        // The angular drag slows a spin until the wheel comes to rest.
        cuerpo.angularDrag = 0.3f;
        // Nine quesitos, so each covers 40 degrees; Random appears three times.
        quesitoScript.TiposQueso[] tipos = { quesitoScript.TiposQueso.Random, quesitoScript.TiposQueso.MasConsonante, quesitoScript.TiposQueso.MenosVocal,
            quesitoScript.TiposQueso.Comodin, quesitoScript.TiposQueso.Random, quesitoScript.TiposQueso.MasVocal,
            quesitoScript.TiposQueso.MenosConsonante, quesitoScript.TiposQueso.Random, quesitoScript.TiposQueso.Wild };
        quesitoScript[] quesos = new quesitoScript[tipos.Length];
        for (int i = 0; i < tipos.Length; i++)
        {
            GameObject q = objeto("quesito" + i, ruleta);
            // Each quesito gets the tag and a Collider; sensorScript sends that Collider in its
            // trigger messages.
            q.tag = "Quesito";
            q.AddComponent<Collider>();
            quesos[i] = q.AddComponent<quesitoScript>();
            quesos[i].tipoQuesoReal = tipos[i];
            rellenar(quesos[i], q);
        }
        sensorScript sensor = ruleta.AddComponent<sensorScript>();
        sensor.quesos = quesos;
        init.ruleta = ruleta;

        GameObject indicador = objeto("indicador", null);
        indicadorScript ind = indicador.AddComponent<indicadorScript>();
        rellenar(ind, indicador);
        // The indicator tuning values: a 0.1 threshold for stopping and 1-second timers between a
        // result and the next turn.
        ind.torqueMinParada = 0.1f;
        ind.defaultTexto = "Resultado: ";
        ind.ruletaBody = cuerpo;
        ind.quesos = quesos;
        ind.tiempoNextTurnMax = 1;
        ind.tiempoMostradoResultadoMax = 1;
        ind.init = init;
        init.indicador = ind;
        sensor.indicador = ind;

        GameObject botonGirar = objeto("botonGirar", null);
        botonScript bs = botonGirar.AddComponent<botonScript>();
        // One charge that takes 1 second and pushes with a force of 10 along z.
        bs.cargaMax = 1;
        bs.tiempoPorCarga = 1;
        bs.fuerzaPorCarga = 10;
        bs.direccionImpulso = new Vector3(0, 0, 1);
        bs.animacionBajadaCantidad = -0.3f;
        bs.animacionBajadaTiempo = 0.2f;
        bs.indicador = ind;
        bs.ruleta = cuerpo;
        bs.liquido = objeto("liquido", botonGirar);
        bs.init = init;
        ind.botonGirar = bs;
        init.botonCarga = bs;

        GameObject botonStart = objeto("botonStart", null);
        botonGenericScript bg = botonStart.AddComponent<botonGenericScript>();
        bg.col = botonStart.AddComponent<CapsuleCollider>();
        // The start collider begins disabled, and inicialScript.pulsarStart does nothing until
        // something enables it.
        bg.col.enabled = false;
        rellenar(bg, botonStart);
        bg.botonTexto.text = "Start";
        init.botonStart = bg;

        // The board: FILAS x COLUMNAS celdas
        GameObject panel = objeto("panel", null, false);
        init.panel = panel.AddComponent<panelScript>();
        // The cells are in row-major order, which is what Consola.Tablero expects when it breaks
        // rows every 14 cells.
        init.panel.celdas = new celdaScript[FILAS * COLUMNAS];
        for (int i = 0; i < init.panel.celdas.Length; i++)
        {
            GameObject g = objeto("celda" + i, panel);
            celdaScript celda = g.AddComponent<celdaScript>();
            celda.anim = g.AddComponent<Animator>();
            celda.celdaDelanteMesh = g.AddComponent<MeshRenderer>();
            celda.celdaDetrasMesh = g.AddComponent<MeshRenderer>();
            celda.animacionActiva = true;
            rellenar(celda, g);
            // Letra is set after rellenar, so the board starts as all spaces.
            celda.Letra = " ";
            init.panel.celdas[i] = celda;
        }

        // Networking: the player prefab, kept out of the scene, and the relay's transport
        GameObject jugador = objeto("jugadorPrefab", null, false);
        // The player prefab is inactive and out of the scene; it gets only the network user
        // script.
        jugador.AddComponent<UsuarioNetworkScript>();
        GameObject red = objeto("NetworkManager", null);
        // NetworkManager uses jugadorPrefab as the player object for each connection.
        red.AddComponent<NetworkManager>().PlayerPrefab = jugador;
        // The relay transport is handed to the main controller.
        init.photonTransp = red.AddComponent<PhotonRealtimeTransport>();
    }
}

// The engine's physics for the pointer's trigger: when the quesito under angle 0 changes, the
// indicator gets OnTriggerExit and OnTriggerEnter.
public class sensorScript : MonoBehaviour
{
    /// <summary>
    /// The indicator receives the trigger messages.
    /// </summary>
    public indicadorScript indicador;
    /// <summary>
    /// The quesitos in angle order; index i covers [i × 360 / n, (i + 1) × 360 / n) of the negated
    /// z angle.
    /// </summary>
    public quesitoScript[] quesos;
    // The index of the quesito under the pointer, -1 until the wheel shows
    [HideInInspector]
    public int actual = -1;

    void OnEnable()
    {
        // Resetting on enable means the first frame after the wheel reappears sends OnTriggerEnter
        // with no OnTriggerExit for the old quesito.
        actual = -1;
    }

    void Update()
    {
        // The z angle is negated and wrapped into [0, 360): z = 30 gives -30, which becomes 330.
        float angulo = ((-transform.eulerAngles.z % 360) + 360) % 360;
        // With 9 quesitos, an angle of 330 gives 330 × 9 / 360 = 8.25, so index 8; the final %
        // keeps a rounding result of exactly n at 0.
        int i = (int)(angulo * quesos.Length / 360) % quesos.Length;
        // Messages go out only when the quesito changes, Exit for the old one before Enter for the
        // new, so the indicator never holds two at once.
        if (i != actual)
        {
            if (actual >= 0)
            {
                // Messages are sent by name to the indicator's object, so any script on it with
                // OnTriggerExit or OnTriggerEnter receives them.
                indicador.gameObject.SendMessage("OnTriggerExit", quesos[actual].GetComponent<Collider>());
            }
            actual = i;
            indicador.gameObject.SendMessage("OnTriggerEnter", quesos[i].GetComponent<Collider>());
        }
    }
}
