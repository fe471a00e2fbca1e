/*
 * Networked per-player object that links each connected player to the inicialScript found in the
 * scene. On enable it hooks the ready flag to that script. In Start, the owning instance decides
 * whether it may join, announces itself through the hall chat and registers in init.usuarios,
 * while copies owned by other peers only register. On disable it writes a local leave line,
 * unhooks and removes itself.
 */
using System.Collections.Generic;
using MLAPI;
using MLAPI.Messaging;
using MLAPI.NetworkVariable;
using UnityEngine;

public class UsuarioNetworkScript : NetworkBehaviour
{
    /// <summary>
    /// Both network variables let any peer write, so copies owned by others can reset imReady in
    /// Start and the owner can set its own name.
    /// </summary>
    public NetworkVariableString nombreUsuario = new NetworkVariableString(new NetworkVariableSettings
    {
        ReadPermission = NetworkVariablePermission.Everyone,
        WritePermission = NetworkVariablePermission.Everyone
    });

    [SerializeField]
    public NetworkVariableBool imReady = new NetworkVariableBool(new NetworkVariableSettings
    {
        ReadPermission = NetworkVariablePermission.Everyone,
        WritePermission = NetworkVariablePermission.Everyone
    },false);
    
    public inicialScript init;

    [HideInInspector]
    public bool yaDisparado;

    private void OnEnable()
    {
        init = GameObject.Find("/botonCamHall").GetComponent<inicialScript>();
        // Paired with the unsubscribe in OnDisable so that a disabled player leaves no handler
        // behind on init.
        imReady.OnValueChanged += init.onImReadyChanged;
    }

    // Start is called before the first frame update
    void Start()
    {
        if (IsOwner)
        {
            if (IsHost)
            {
                init.empezado.Value = false;
                yaDisparado = false;
            }
            // Joining is allowed when the game has not started. It is also allowed when the game
            // has started, the hall history lists this user in the current room, and
            // init.estaEnEstaSala returns false for the name.
            if (!(init.empezado.Value) || ((init.empezado.Value) && (init.hall.estoyEnEstaSala(init.salaNombre) && !init.estaEnEstaSala(init.usuarioName))))
            {
                init.usuario = this;
                nombreUsuario.Value = init.usuarioName;
                init.hall.enviarChatServerRpc(init.usuarioName, " se ha unido", hallScript.modoChat.Conexion);
                if(init.empezado.Value && !IsHost)
                {
                    init.activarPanel();
                }
                init.botonStart.activarCarga(false,true);
            }
            else
            {
                // A rejected player disconnects and returns before reaching init.usuarios, so the
                // room count never includes it.
                NetworkManager.Singleton.StopClient();
                init.TiempoPanel = -1;
                init.salaNumUsuariosReady = 0;
                init.textoSalaNumUsuarios.text = "SALA YA HA EMPEZADO Y NO ERES BIENVENIDO";
                init.textoSalaNumUsuarios.color = new Color(0.75f, 0, 0);
                return;
            }
        }
        else if (!init.empezado.Value)
        {
            init.botonStart.activarCarga(false, true);
            imReady.Value = false;
        }
        init.usuarios.Add(this);
        init.actualizarTextoSala();
    }

    private void OnDisable()
    {
        string nombre = nombreUsuario.Value == null ? null : nombreUsuario.Value.Replace(hallScript.CHAT_NOPERMITIDO, "<noparse>" + hallScript.CHAT_NOPERMITIDO + "</noparse>");
        init.hall.chats.AppendLine("<color=#FF0000>(" + System.DateTime.Now.ToString("HH:mm") + ") <b>[" + nombre + "]</b> ha salido.</color>");
        init.hall.campoChat.text = init.hall.chats.ToString();
        init.sonidoChat.Play();
        imReady.OnValueChanged -= init.onImReadyChanged;
        init.usuarios.Remove(this);
        if (IsOwner && !yaDisparado)
        {
            init.pulsarKillUsuario();
        }
    }
}
