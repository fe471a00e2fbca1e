/*
 * Runs a Unity login screen and a custom-panel screen on top of a set of web endpoints, each
 * called with a form POST that carries secretoKey. Button handlers check input, move one of three
 * state counters (pulsadoLogin, pulsadoRecuperacion, pulsadoRegistrar) and start coroutines. The
 * coroutines fill usuarios and paneles from replies made of '¬'-separated rows with '|'-separated
 * fields. Update polls pulsadoLogin every frame and carries each flow forward once data has
 * arrived: the login or registration check, the panel-ID check, and finally handing the chosen
 * panel to init.Setup. Passwords are stored as PBKDF2 hashes with a per-user salt.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// Holds both screens: the Inspector supplies the UI references, sprites, endpoint URLs and the
/// inicialScript that receives the result. Each coroutine reports back by writing shared fields and
/// state counters. It does not call the next step directly.
/// </summary>
public class loginScript : MonoBehaviour
{
    public InputField usuarioField;
    public Text usuarioLabel;
    public InputField passwordField;
    public Text passwordLabel;
    public Text estadoTexto;
    public Button offlineButton;
    public Button classicButton;
    public Button conectarButton;
    public Button recuperarButton;
    public Button actualizarButton;
    public Button entrarPPButton;
    public Button registrarPPButton;
    public TMP_Text versionTexto;
    /// <summary>
    /// Set to true only by comprobarActualizaciones, when the server's version text differs from
    /// Application.version. After that, pulsarActualizar opens actualizarURL instead of checking
    /// again.
    /// </summary>
    private bool hayNuevaVersion;
    /// <summary>
    /// Stays false until the first Update has run the one-time start-up work: the update check, the
    /// saved user name and primerClick.
    /// </summary>
    private bool comprobadoActualizacionesInit;
    public Dropdown panelIDDropdown;
    public InputField panelIDPPField;
    public Dropdown usuarioDropdown;
    /// <summary>
    /// Holds the favourite state shown when the last user was selected. Assigning isOn in code can
    /// raise the toggle's change event too, so usuFavoritoToggleCambiado writes PlayerPrefs only
    /// when the value differs from this one.
    /// </summary>
    private bool usuFavoritoValorAlmacenado;
    public Toggle usuFavoritoToggle;
    public Sprite favoritoImagen;
    public Sprite empezadoImagen;
    public Sprite solucionadoImagen;
    public Sprite ocultoImagen;
    public Text estadoPP;
    public InputField pistaPPField;
    public InputField panelPPField;
    public InputField panelIDRegistrarPPField;
    public Toggle visibilidadToggle;
    public string recuperarUsuarioURL;
    public string cambiarContrasenaURL;
    public string registrarUsuariosURL;
    public string obtenerUsuariosURL;
    public string registrarPanelesURL;
    public string obtenerPanelesURL;
    public string actualizarURL;
    public string comprobarActualizacionURL;
    public string resetearPartidasURL;
    public string eliminarPanelURL;
    /// <summary>
    /// This user's panels are loaded when Classic mode opens. pulsarClassic pins this user to index
    /// 0 of the user dropdown, and usuarioDropdownCambiado treats index 0 as a favourite that
    /// cannot be removed.
    /// </summary>
    public string usuarioPanelDiario;
    /// <summary>
    /// Receives modoJuego, usuarioName and primerClick. On pulsadoLogin 9 it also receives the
    /// selected panel through Setup; it also supplies hall.obtenerPartidasURL.
    /// </summary>
    public inicialScript init;
    public GameObject panelLogin;
    public GameObject panelPersonalizado;
    /// <summary>
    /// One row per user from obtenerUsuarios: [0] name, [1] Base64 PBKDF2 hash, [2] Base64 salt,
    /// [3] the text shown after " | " in the user dropdown. It is null while a request is pending
    /// or after a failed one, and an empty array when the reply has no rows.
    /// </summary>
    private string[][] usuarios;
    /// <summary>
    /// One row per panel from obtenerPaneles: [0] ID in the form yyyyMMdd-NN, [1] owner, [2] hint
    /// with its "Pista: " prefix, [3] panel text. The last field is compared to "1" for visibility,
    /// and it is [4] where comprobarORegistrarPanel reads it.
    /// </summary>
    private string[][] paneles;
    /// <summary>
    /// panel, pista, IDPanel and UsuarioPanel describe the panel being loaded or saved. They are
    /// filled by obtenerPanel, comprobarORegistrarPanel or registrarPanel, and read by Update in
    /// state 9.
    /// </summary>
    private string panel;
    private string pista;
    private string IDPanel;
    private string UsuarioPanel;
    /// <summary>
    /// Keeps the first password typed during registration between the two Conectar presses, because
    /// the form is cleared in between. It is compared with the second entry in state 2.
    /// </summary>
    private string passwordTempRegistro;

    // Para los hashse de password, un [0] que coincide en todas las contraseñas y que no se puede cambiar aunque la BBDD sea hackeada
    public static byte[] saltInterna = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
    // Clave en string para aceptar la conexión para que no usen maliciosamente los PHP desde fuera, como límite máximo 63 caracteres
    public static string secretoKey = "YOUR_SECRET_KEY";
    // 128bits salt salt mínimo recomendado tamaño en memoria
    public static int tamanoSaltRandom = 16;
    // 192bits hash mínimo recomendado tamaño en memoria
    public static int tamanoHash = 24;
    // Número de iteraciones de Rfc2898DeriveBytes, estándar recomendado es 10k
    public static int iteraciones = 10000;
    // Almacenamiento en memoria RAM para almacenar los paneles desde distintas fuentes y marcar los resueltos de diferente color
    private Dictionary<string, byte> panelesResueltos = new Dictionary<string, byte>();
    // Tamaño mínimo recomendado de contraseña
    private static short minimoContrasena = 6;
    // Expresión regular para poder rechazar nombre de usuarios con caracteres como '|','<',',' que pueden ser problemáticos en la BBDD
    // usado también para CODIGOS
    public static string USUARIO_DENEGADOS = "[^ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789_-]";
    // Expresión regular para el formato de los IDs de panel
    public static string NUMEROS_PERMITIDOS = "^[0123456789]+-[0123456789]{2}$";

    // Búsqueda y desarrollo local de variables y valores
    private short pulsadoLogin = -1;
    /// <summary>
    /// Recovery steps: -1 means nothing is pending, 0 means a code was emailed and is awaited, 1
    /// means the code was accepted and the new password is awaited twice.
    /// </summary>
    private short pulsadoRecuperacion = -1;
    /// <summary>
    /// Panel-save steps: -1 means idle, 0 means the user's panels are being refetched to check the
    /// ID, 1 means an existing ID was found and a second press confirms overwrite or delete.
    /// </summary>
    private short pulsadoRegistrar = -1;


    /* Al registrar un usuario o cambiar su contraseña, se guarda un salt específico por usuario
     * 
     * Hasheo con: PBKDF2 (Rfc2898DeriveBytes), 10k iteraciones, hash de 24 bytes, salt aleatorio + salt interno
     * */
    public static byte[] CreateSalt() {
        // Fills tamanoSaltRandom (16) cryptographically random bytes. The final salt is these
        // bytes followed by saltInterna, so its length is 16 plus saltInterna's length. That whole
        // array is Base64-stored per user, so verification rebuilds the same bytes from the stored
        // value.
        var rndGenerator = new RNGCryptoServiceProvider();
        byte[] randomSaltBytes = new byte[tamanoSaltRandom];
        rndGenerator.GetBytes(randomSaltBytes);

        List<byte> saltList = new List<byte>();
        saltList.AddRange(randomSaltBytes);
        saltList.AddRange(saltInterna);

        return saltList.ToArray();
    }
    /// <summary>
    /// Overload for the login check: the salt arrives in the Base64 form stored in usuarios[x][2].
    /// Convert.FromBase64String throws FormatException on text that is not valid Base64.
    /// </summary>
    public static string CreateHash(string input, string salt)
    {
        return CreateHash(input, Base64Decode(salt));
    }
    private static string CreateHash(string input, byte[] salt)
    {
        // PBKDF2 with iteraciones rounds; this Rfc2898DeriveBytes constructor uses HMAC-SHA1.
        var pbkdf2 = new Rfc2898DeriveBytes(input, salt, iteraciones);
        // Takes tamanoHash = 24 bytes. Base64 of 24 bytes is exactly 32 characters with no padding
        // (24 / 3 × 4), which calcularRecuperacion relies on when it indexes into a stored hash.
        byte[] hash = pbkdf2.GetBytes(tamanoHash);

        return Base64Encode(hash);
    }

    public static string Base64Encode(byte[] bytes) {
        return Convert.ToBase64String(bytes);
    }

    public static byte[] Base64Decode(string base64EncodedData) { 
        return Convert.FromBase64String(base64EncodedData); 
    }


    // Botón de salir del juego
    public void pulsarSalir() {
        Application.Quit();
    }

    /// <summary>
    /// Returns from the custom-panel screen to the login screen in the connected state (4). Setting
    /// pulsadoRegistrar to -1 drops any pending overwrite confirmation, and both panel buttons are
    /// re-enabled.
    /// </summary>
    public void pulsarAtras() {
        this.pulsadoLogin = 4;
        this.pulsadoRegistrar = -1;
        this.entrarPPButton.interactable = true;
        this.registrarPPButton.interactable = true;
        this.estadoPP.color = Color.black;

        this.panelLogin.SetActive(true);
        this.panelPersonalizado.SetActive(false);
    }

    /// <summary>
    /// Only switches the game mode; no state counter or screen is touched here.
    /// </summary>
    public void pulsarOffline() {
        this.init.modoJuego = inicialScript.ModosJuego.Offline;
    }

    /// <summary>
    /// Needs usuarios already filled. The classic button is enabled on a successful login, which
    /// happens only after obtenerUsuarios has delivered the list; otherwise the foreach below would
    /// hit a null array.
    /// </summary>
    public void pulsarClassic()
    {
        this.init.modoJuego = inicialScript.ModosJuego.Classic;

        // State 5 means waiting for panels. Update does nothing in this state, and the panel
        // coroutines later set 6 or 4.
        this.pulsadoLogin = 5;
        StartCoroutine(this.obtenerPaneles(this.usuarioPanelDiario, true));

        // Stays disabled until obtenerPaneles or obtenerPartidasFinalizadas re-enables it at the
        // end of its request.
        this.classicButton.interactable = false;
        
        this.panelLogin.SetActive(false);
        this.panelPersonalizado.SetActive(true);

        this.usuarioDropdown.ClearOptions();
        List<Dropdown.OptionData> data = new List<Dropdown.OptionData>();

        short contFavs = 0;
        // Favourites are stored in PlayerPrefs as one comma-terminated list of names, such as
        // "ana,luis,".
        string usuFavoritos = PlayerPrefs.GetString("usuFavoritos", "");

        // Builds the order: the daily user goes in at index 0, each favourite goes in at contFavs
        // (right after the earlier favourites), and the rest are appended. Example: users [b,
        // daily, a] with favourites "a,": b → [b]; daily → [daily, b], contFavs 1; a inserted at 1
        // → [daily, a, b].
        foreach (string[] usu in this.usuarios)
        {
            Dropdown.OptionData nuevo;
            // The label "name | field3" is split back to the bare name by getUsuSinLabel wherever
            // the selection is used.
            string texto = usu[0] + " | " + usu[3];

            if (usu[0].Equals(this.usuarioPanelDiario))
            {
                nuevo = new Dropdown.OptionData(texto, this.favoritoImagen);

                data.Insert(0, nuevo);
                contFavs++;
            }
            else if (("," + usuFavoritos).Contains("," + usu[0] + ","))
            {
                // Putting "," in front of the stored list lets its first name match as well.
                // Searching for ",name," prevents partial hits, such as "an" inside "ana,".
                nuevo = new Dropdown.OptionData(texto, this.favoritoImagen);
                
                data.Insert(contFavs, nuevo);
                contFavs++;
            }
            else
            {
                nuevo = new Dropdown.OptionData(texto);
                
                data.Add(nuevo);
            }
        }
        
        this.usuarioDropdown.AddOptions(data);
    }

    public void pulsarRecuperacion()
    {
        // First press: the user list and the emailed code are requested together. The list is only
        // needed at the next press (state 0), so the order in which the two requests finish does
        // not matter here.
        if (this.pulsadoRecuperacion == -1)
        {
            // Obtener todos los usuarios de la BBDD y cuando se termina coger el que sea igual y calcular el hash con el de la BBDD y comprobar
            StartCoroutine(this.obtenerUsuarios());

            // Petición de código para recuperar
            StartCoroutine(this.recuperarUsuario());
        }
        else if (this.pulsadoRecuperacion == 0)
        {
            // Comprobar código de recuperación
            string[] usuBD = null;
            // Case-insensitive linear search by user name, the same match rule the login check
            // uses.
            if (this.usuarios != null && this.usuarios.GetLength(0) > 0)
            {
                for (int x = 0; x < this.usuarios.GetLength(0); x++)
                {
                    if (this.usuarios[x][0].ToLowerInvariant().Equals(this.usuarioField.text.ToLowerInvariant()))
                    {
                        usuBD = this.usuarios[x];
                        break;
                    }
                }
            }
            else
            {
                this.usuarios = null;
            }


            // The typed code must equal the code derived from the stored hash for today's day of
            // the month. A null usuBD short-circuits before calcularRecuperacion is called.
            if (usuBD != null && this.passwordField.text.Equals(loginScript.calcularRecuperacion(usuBD[1])))
            {
                this.estadoTexto.color = Color.black;
                this.estadoTexto.text = "Código correcto, introducir por duplicado la nueva contraseña.";

                // The name is saved now because the usuario field is reused below for the first
                // copy of the new password. cambiarContrasena sends init.usuarioName.
                this.init.usuarioName = this.usuarioField.text;

                this.passwordLabel.text = "Repetir contraseña:";
                this.passwordField.characterLimit = 20;
                this.passwordField.placeholder.GetComponent<Text>().text = "(máx. 20, mín " + loginScript.minimoContrasena + " caracteres)";
                this.passwordField.text = "";

                this.usuarioLabel.text = "Contraseña:";
                // Both fields are repurposed: usuario becomes the first password entry (masked)
                // and password becomes the repeat entry. State 1 compares the two.
                this.usuarioField.contentType = InputField.ContentType.Password;
                this.usuarioField.characterLimit = 20;
                this.usuarioField.placeholder.GetComponent<Text>().text = "(máx. 20 caracteres)";
                this.usuarioField.text = "";

                this.pulsadoRecuperacion = 1;
            }
            else
            {
                // A failure puts both fields back to the normal login layout and returns to -1, so
                // the next press starts recovery from scratch.
                this.estadoTexto.color = new Color(0.75f, 0f, 0f);
                if (usuBD == null)
                {
                    this.estadoTexto.text = "Usuario no existe";
                }
                else
                {
                    this.estadoTexto.text = "Código incorrecto";
                }

                this.passwordLabel.text = "Contraseña:";
                this.passwordField.characterLimit = 20;
                this.passwordField.placeholder.GetComponent<Text>().text = "(máx. 20, mín " + loginScript.minimoContrasena + " caracteres)";
                this.passwordField.text = "";

                this.usuarioLabel.text = "Usuario:";
                this.usuarioField.contentType = InputField.ContentType.Standard;
                this.usuarioField.characterLimit = 20;
                this.usuarioField.placeholder.GetComponent<Text>().text = "(máx. 20, solo alfanumérico sin tildes, _ y -)";
                this.usuarioField.text = "";

                this.conectarButton.interactable = true;
                this.pulsadoRecuperacion = -1;
            }
        }
        else if (this.pulsadoRecuperacion == 1)
        {
            // Cambiar la contraseña del usuario en la BBDD si las dos introducidas coinciden y tienen el tamaño mínimo
            if (this.passwordField.text.Equals(this.usuarioField.text) && this.passwordField.text.Length >= loginScript.minimoContrasena)
            {
                // The success text is shown before the request finishes; cambiarContrasena
                // replaces it only if the request fails.
                this.estadoTexto.color = Color.black;
                this.estadoTexto.text = "Cambio de contraseña correcto";

                // StartCoroutine runs the coroutine at once up to its first yield. The new
                // password and init.usuarioName are therefore read before the lines below clear
                // them; moving this call after those lines would hash an empty password.
                StartCoroutine(this.cambiarContrasena());
            }
            else
            {
                this.estadoTexto.color = new Color(0.75f, 0f, 0f);
                this.estadoTexto.text = "Contraseñas introducidas no coinciden o es inferior a " + loginScript.minimoContrasena + " caracteres";
            }

            // The form returns to the login layout whether or not the two passwords matched, so a
            // mismatch also restarts recovery at -1.
            this.passwordLabel.text = "Contraseña:";
            this.passwordField.characterLimit = 20;
            this.passwordField.placeholder.GetComponent<Text>().text = "(máx. 20, mín " + loginScript.minimoContrasena + " caracteres)";
            this.passwordField.text = "";

            this.usuarioLabel.text = "Usuario:";
            this.usuarioField.contentType = InputField.ContentType.Standard;
            this.usuarioField.characterLimit = 20;
            this.usuarioField.placeholder.GetComponent<Text>().text = "(máx. 20, solo alfanumérico sin tildes, _ y -)";
            this.usuarioField.text = "";

            this.init.usuarioName = "";

            this.conectarButton.interactable = true;
            this.pulsadoRecuperacion = -1;
        }
    }

    /// <summary>
    /// Login starts only from state -1. Presses made while a check or a registration is running (0,
    /// 2, 3) fall through every branch and are ignored.
    /// </summary>
    public void pulsarConectar() {
        if (this.pulsadoLogin == -1)
        {
            this.init.usuarioName = "";

            // Comprobar que no está vacío el nombre de usuario
            if (usuarioField.text.Equals(""))
            {
                this.estadoTexto.color = new Color(0.75f, 0f, 0f);
                this.estadoTexto.text = "Nombre de usuario está vacío";
                return;
            }

            // Validar que no hay caracteres inválidos
            Regex forbidden = new Regex(loginScript.USUARIO_DENEGADOS, RegexOptions.IgnoreCase);
            // The pattern matches any character outside A–Z, digits, '_' and '-'. IgnoreCase lets
            // lower-case letters pass too. Example: "Ana_1" is accepted, while "ana.b" or "año" is
            // rejected.
            Match forbiddenMatch = forbidden.Match(usuarioField.text);
            if (forbiddenMatch.Success)
            {
                this.estadoTexto.color = new Color(0.75f, 0f, 0f);
                this.estadoTexto.text = "Nombre de usuario tiene algún caracter inválido";
                return;
            }

            // Obtener todos los usuarios de la BBDD y cuando se termina coger el que sea igual y calcular el hash con el de la BBDD y comprobar
            this.pulsadoLogin = 0;
            this.recuperarButton.interactable = false;
            StartCoroutine(this.obtenerUsuarios());
        }
        else if (this.pulsadoLogin == 1)
        {
            // Comprobar que es igual el password para poder registrar el usuario en la BBDD
            this.pulsadoLogin = 2;
        }
        else if (this.pulsadoLogin == 4) {

            // State 4 is connected, so this press logs out: the fields and the recovery button are
            // re-enabled, the button reads "Conectar" again, and Classic stays disabled until the
            // next login.
            this.usuarioField.interactable = true;
            this.passwordField.interactable = true;

            this.recuperarButton.interactable = true;
            this.conectarButton.GetComponentInChildren<Text>().text = "Conectar";

            this.classicButton.interactable = false;

            this.estadoTexto.color = Color.black;
            this.estadoTexto.text = "Desconectado";

            this.pulsadoLogin = -1;
        }
    }

    // Solo abre la página donde descargar la aplicación, no hace una auto actualización
    public void pulsarActualizar() {
        // The same button has two roles: once a newer version has been found it opens the download
        // page, otherwise it runs the version check.
        if (this.hayNuevaVersion)
        {
            Application.OpenURL(this.actualizarURL);
        }
        else
        {
            this.estadoTexto.color = Color.black;
            this.estadoTexto.text = "Comprobando actualizaciones...";
            // Disabled so that checks cannot overlap; comprobarActualizaciones re-enables it on
            // every outcome.
            this.actualizarButton.interactable = false;

            StartCoroutine(this.comprobarActualizaciones());
        }
    }

    /// <summary>
    /// Compares the reply body with Application.version as plain strings. Any difference at all,
    /// including extra whitespace, counts as a new version and switches the button to its download
    /// role.
    /// </summary>
    private IEnumerator comprobarActualizaciones() {
        UnityWebRequest www = UnityWebRequest.Get(this.comprobarActualizacionURL);
        yield return www.SendWebRequest();

        if(www.result != UnityWebRequest.Result.Success) {
            this.estadoTexto.color = new Color(0.75f, 0f, 0f);
            this.estadoTexto.text = "Error comprobando actualizaciones: " + www.error;
            this.actualizarButton.GetComponentInChildren<Text>().text = "Comprobar Actualizaciones";
        }
        else {
            if (www.downloadHandler.text.Equals(Application.version))
            {
                this.estadoTexto.color = Color.black;
                this.estadoTexto.text = "No hay nuevas actualizaciones";
                this.actualizarButton.GetComponentInChildren<Text>().text = "Comprobar Actualizaciones";
            }
            else
            {
                this.estadoTexto.color = Color.black;
                this.estadoTexto.text = "Actualizaciones comprobadas";
                this.actualizarButton.GetComponentInChildren<Text>().text = "¡Nueva actualización: " + www.downloadHandler.text + "!";
                this.actualizarButton.image.color = Color.yellow;
                this.hayNuevaVersion = true;
            }
        }

        this.actualizarButton.interactable = true;
    }


    /* Clave de la lógica:
     * Si el usuario no existe en la BBDD, se prepara el registro pidiendo el email y repetir la contraseña
     * Si existe, se calcula el hash de la contraseña introducida con su salt y se compara con el de la BBDD
     * Para registrar, las dos contraseñas deben coincidir y tener el tamaño mínimo
     * Si ninguno de estos supuestos es cierto, deniega la conexión
     * */
    private void comprobarORegistrarLogin() {
        // State 0 resolves the login once usuarios exists. States 1 and 3 pass through here
        // without effect, and state 2 checks the registration passwords.
        if (this.pulsadoLogin == 0)
        {
            // Null means obtenerUsuarios has not answered yet, so nothing happens and Update tries
            // again next frame. On a failed request the state has already returned to -1.
            if (this.usuarios != null)
            {
                string[] usuBD = null;

                int x;
                if(this.usuarios.GetLength(0) > 0) {
                    for (x = 0; x < this.usuarios.GetLength(0); x++)
                    {
                        if (this.usuarios[x][0].ToLowerInvariant().Equals(this.usuarioField.text.ToLowerInvariant()))
                        {
                            usuBD = this.usuarios[x];
                            break;
                        }
                    }
                }
                else {
                    // An empty list is treated like an unknown name: usuBD stays null and the
                    // registration branch below runs.
                    this.usuarios = null;
                }


                // Unknown name: registration starts. The name is saved in init.usuarioName, the
                // first password goes into passwordTempRegistro, the usuario field turns into the
                // email field, and state 1 waits for the next Conectar press, which sets 2.
                if (usuBD == null)
                {
                    this.estadoTexto.color = Color.black;
                    this.estadoTexto.text = "Usuario no existe. Para registrar un nuevo usuario, introducir email y contraseña de nuevo";
                    this.conectarButton.GetComponentInChildren<Text>().text = "Registrar";

                    this.init.usuarioName = this.usuarioField.text;

                    this.usuarioLabel.text = "Email:";
                    this.usuarioField.contentType = InputField.ContentType.Standard;
                    this.usuarioField.characterLimit = 100;
                    this.usuarioField.placeholder.GetComponent<Text>().text = "(máx. 100 caracteres)";
                    this.usuarioField.text = "";
                    this.passwordTempRegistro = this.passwordField.text;
                    this.passwordField.placeholder.GetComponent<Text>().text = "(máx. 20, min " + loginScript.minimoContrasena + " caracteres)";
                    this.passwordField.text = "";

                    this.pulsadoLogin = 1;
                }
                else
                {
                    // Recomputes PBKDF2 over the typed password with the user's stored salt
                    // (usuBD[2]) and compares the Base64 result with the stored hash (usuBD[1]) as
                    // strings.
                    string hashBD = usuBD[1];
                    string hashIntroducido = CreateHash(this.passwordField.text, usuBD[2]);

                    // Comparar los hashes
                    if (hashBD.Equals(hashIntroducido))
                    {
                        this.init.usuarioName = usuBD[0];

                        this.estadoTexto.color = new Color(0f, 0.75f, 0f);
                        this.estadoTexto.text = "Conectado";

                        // Remembered for the next start-up, when Update puts this name back into
                        // the usuario field.
                        PlayerPrefs.SetString("Usuario", this.init.usuarioName);

                        this.usuarioField.interactable = false;
                        this.passwordField.interactable = false;

                        this.conectarButton.GetComponentInChildren<Text>().text = "Desconectar";
                        this.classicButton.interactable = true;
                        this.pulsadoLogin = 4;
                    }
                    else
                    {
                        this.estadoTexto.color = new Color(0.75f, 0f, 0f);
                        this.estadoTexto.text = "Ya existe ese usuario y la contraseña es incorrecta";

                        this.recuperarButton.interactable = true;
                        // Back to -1 so that Conectar can retry. The recovery button is re-enabled
                        // for a forgotten password.
                        this.pulsadoLogin = -1;
                    }
                }
            }
        }
        else if (this.pulsadoLogin == 2)
        {
            // Comprobar que las contraseñas coinciden y que el tamaño es el mínimo para el registro
            if (this.passwordTempRegistro.Equals(this.passwordField.text) && this.passwordField.text.Length >= loginScript.minimoContrasena)
            {
                // State 3 keeps Update from re-entering this branch while the request runs;
                // registrarUsuario sets -1 when it finishes. The success text is replaced only if
                // the request fails.
                this.pulsadoLogin = 3;
                this.estadoTexto.color = Color.black;
                this.estadoTexto.text = "Registro correcto. Ya puedes loginearte";

                // This runs at once up to its first yield, so it reads the email still in
                // usuarioField and the repeat password before the lines below put the user name
                // back into that field.
                StartCoroutine(this.registrarUsuario());

                this.passwordTempRegistro = "";
            }
            else
            {
                this.estadoTexto.color = new Color(0.75f, 0f, 0f);
                this.estadoTexto.text = "Contraseñas introducidas no coinciden o es inferior a " + loginScript.minimoContrasena + " caracteres";
                this.passwordField.text = "";
                // On a mismatch the flow returns to -1 with the name put back below, so the user
                // can press Conectar again and restart the check.
                this.pulsadoLogin = -1;
                this.recuperarButton.interactable = true;
            }

            this.conectarButton.GetComponentInChildren<Text>().text = "Conectar";

            // In both outcomes the form returns to the login layout, with the name typed at the
            // start back in the usuario field.
            this.usuarioField.text = this.init.usuarioName;
            this.usuarioLabel.text = "Usuario:";
            this.usuarioField.contentType = InputField.ContentType.Standard;
            this.usuarioField.characterLimit = 20;
            this.usuarioField.placeholder.GetComponent<Text>().text = "(máx. 20, solo alfanumérico sin tildes, _ y -)";
        }
    }

    /* El código de recuperación son 6 caracteres del hash de la contraseña guardado en la BBDD, empezando en la posición 2
     * y saltando de tantos en tantos como el primer número de {5, 3, 2, 1} que divide al día del mes actual
     * */
    private static string calcularRecuperacion(string hash) {
        // Uses the first divisor of today's day-of-month in {5, 3, 2, 1} as the step. Since 1
        // divides every day, the step is never 0. Day 14: 14%5 = 4, 14%3 = 2, 14%2 = 0, so the
        // step is 2 and the characters are taken at 2, 4, 6, 8, 10 and 12. Day 15 gives step 5 and
        // indexes 2, 7, 12, 17, 22, 27.
        short[] multi = new short[] { 5,3,2,1 };
        int today = DateTime.Today.Day;
        short multipli = 0;
        foreach (short mul in multi)
        {
            if (today % mul == 0)
            {
                multipli = mul;
                break;
            }
        }

        string code = "";
        // Six characters; the largest index is 2 + 5×5 = 27, which stays inside the 32-character
        // Base64 hash. Uses the local date, so the code is checked against the day on which it is
        // entered.
        for (short x = 0; x < 6; x++)
        {
            code += hash.Substring(2 + x * multipli, 1);
        }
        return code;
    }

    void Start() {
        // Shows Application.version, the same value comprobarActualizaciones compares with the
        // server reply.
        this.versionTexto.text = "Bralelia Ltd. Ver: " + Application.version;
    }

    /// <summary>
    /// Each frame continues the flow held in pulsadoLogin: -1 not connected, 0 checking login, 1
    /// waiting for email and repeat password, 2 checking registration, 3 registering, 4 connected
    /// and idle, 5 waiting for panels, 6 panels loaded, 8 resetting games, 9 loading the chosen
    /// panel.
    /// </summary>
    void Update()
    {
        if (this.pulsadoLogin >= 0)
        {
            if (this.pulsadoLogin <= 2)
            {
                comprobarORegistrarLogin();
            }
            else if (this.pulsadoLogin == 6)
            {
                // State 6 is polled every frame. comprobarORegistrarPanel acts only when
                // pulsadoRegistrar is 0, so once the panels are loaded this is otherwise idle.
                comprobarORegistrarPanel();
            }
            else if (this.pulsadoLogin == 9)
            {
                // Reached from obtenerPanel or registrarPanel/resetearPartidas once IDPanel,
                // UsuarioPanel, pista and panel are set. It hands them to init.Setup, resets this
                // screen and then deactivates its own GameObject, which also stops Update from
                // running.
                this.estadoPP.color = Color.black;
                this.estadoPP.text = "Cargando panel...";

                this.init.Setup(this.IDPanel, this.UsuarioPanel, this.pista, this.panel);

                this.usuarioDropdown.value = 0;
                this.panelIDPPField.text = "";
                this.pistaPPField.text = "";
                this.panelPPField.text = "";
                
                // Returning to 4 and clearing paneles and panelesResueltos means a later visit to
                // this screen starts from freshly fetched lists.
                this.pulsadoLogin = 4;
                this.paneles = null;

                this.panelesResueltos.Clear();

                this.panelLogin.SetActive(false);
                this.panelPersonalizado.SetActive(false);
                this.gameObject.SetActive(false);
            }
        }
            
        // Runs on the first frame only: it starts the update check, pre-fills the last saved user
        // and loads primerClick into init.
        if (!this.comprobadoActualizacionesInit)
        {
            // Comprobar actualizaciones la primera vez que se comienza
            this.pulsarActualizar();

            this.usuarioField.text = PlayerPrefs.GetString("Usuario", "");

            this.init.primerClick = PlayerPrefs.GetInt("primerClick", 0);

            this.comprobadoActualizacionesInit = true;
        }
    }

    private void comprobarORegistrarPanel() {


        // Entered after obtenerPaneles(init.usuarioName, false) has set state 6, so paneles holds
        // the logged-in user's panels. Setting pulsadoRegistrar to -1 (in registrarPanel) or to 1
        // stops this from repeating every frame.
        if (this.pulsadoRegistrar == 0)
        {
            // Se comprueba si ya existe un panel del usuario con ese ID para pedir confirmación antes de sobreescribirlo
            if (this.paneles != null)
            {
                // Si viene vacío se crea panel con último número + 1
                if (this.panelIDRegistrarPPField.text.Equals(""))
                {
                    // With an empty ID, the new suffix is 1 plus the number of the user's panels
                    // whose date part is today. Example: two panels today give last = 3 and the ID
                    // "yyyyMMdd-03".
                    short last = 1;
                    // Debe buscar para el mismo día el último código
                    for (int x = 0; x < this.paneles.Length; x++)
                    {
                        string[] pan = this.paneles[x];
                        if (pan[1].Equals(this.init.usuarioName))
                        {
                            // The date part is everything before the '-' of the stored ID,
                            // compared with today's local date in the same yyyyMMdd format.
                            string yyyyMMdd = pan[0].Substring(0, pan[0].IndexOf('-'));
                            if (yyyyMMdd.Equals(DateTime.Now.ToString("yyyyMMdd"))) {
                                last++;
                            }
                        }
                    }
                    // The suffix has two digits, so a 100th panel on one day is refused and the
                    // screen goes back to the connected state.
                    if (last > 99)
                    {
                        this.estadoPP.color = new Color(0.75f, 0f, 0f);
                        this.estadoPP.text = "Demasiados paneles al día";

                        this.pulsadoLogin = 4;
                        this.pulsadoRegistrar = -1;

                        this.registrarPPButton.interactable = true;
                        this.entrarPPButton.interactable = true;
                    }
                    else
                    {
                        // "D2" pads to two digits: last = 3 gives "03".
                        this.IDPanel = DateTime.Now.ToString("yyyyMMdd") + "-" + last.ToString("D2");

                        // A new ID, so the panel is saved without the rewrite flag and without a
                        // game reset.
                        StartCoroutine(this.registrarPanel(false, false));
                    }
                }
                else
                {
                    // An explicit ID is looked up among the user's own panels; a match means the
                    // save would overwrite that panel.
                    string[] panelReescribir = null;
                    for (int x = 0; x < this.paneles.Length; x++)
                    {
                        string[] pan = this.paneles[x];
                        if (pan[1].Equals(this.init.usuarioName) && pan[0].Equals(this.panelIDRegistrarPPField.text))
                        {
                            panelReescribir = pan;
                            break;
                        }
                    }

                    this.IDPanel = this.panelIDRegistrarPPField.text;

                    if (panelReescribir != null)
                    {
                        // Found: the form is filled with the stored panel. The "Pista: " prefix
                        // that registrarPanel adds is stripped again. The old text is kept in
                        // this.panel so that the confirming press can tell whether it changed and
                        // decide whether to reset games.
                        this.estadoPP.color = new Color(1f, 0.54f, 0f);
                        this.estadoPP.text = "Ya existe panel con ese código. Click OK para sobreescribir, cambia el Código para hacer otro panel o deja en blanco el Panel para borrarlo";
                        this.pistaPPField.text = panelReescribir[2].Substring("Pista: ".Length);
                        this.panelPPField.text = panelReescribir[3];
                        this.panel = panelReescribir[3];

                        if (panelReescribir[4].Equals("1"))
                        {
                            this.visibilidadToggle.isOn = true;
                        }
                        else
                        {
                            this.visibilidadToggle.isOn = false;
                        }

                        // Waits for a second press of the register button.
                        // pulsarRegistrarPanelPersonalizado confirms only if the ID field still
                        // holds IDPanel.
                        this.pulsadoRegistrar = 1;
                        // Only the register button comes back; the enter button stays disabled
                        // from the first press until the save or delete finishes.
                        this.registrarPPButton.interactable = true;
                    }
                    else
                    {
                        StartCoroutine(this.registrarPanel(false, false));
                    }
                }
            }
            else
            {
                // No entran porque al iniciar cuando se loguea con un usuario correcto se obtienen todos los paneles en BBDD
                this.IDPanel = this.panelIDRegistrarPPField.text;
                // With no panel list there is nothing to compare against, so the typed ID is saved
                // as new.
                StartCoroutine(this.registrarPanel(false, false));
            }
        }
    }

    public void panelDropdownCambiado() {
        // Copies the selected option's text, which is a panel ID, into the field that
        // pulsarObtenerPanelPersonalizado reads.
        if(this.panelIDDropdown.options.Count > 0)
        {
            this.panelIDPPField.text = this.panelIDDropdown.options[this.panelIDDropdown.value].text;
        }
    }

    private string getUsuSinLabel(string usuConLabel)
    {
        // Cuts the label at the character before '|' to drop " | …". Example: "ana | 3" has '|' at
        // 4, and Remove(3) gives "ana". The label must contain '|' at index 1 or later, or Remove
        // throws.
        return usuConLabel.Remove(usuConLabel.IndexOf('|') - 1);
    }


    /// <summary>
    /// Changing the user clears the panel ID and reloads that user's panels with their game status;
    /// the favourite toggle is synced to the new selection.
    /// </summary>
    public void usuarioDropdownCambiado()
    {
        if (this.usuarioDropdown.options.Count > 0)
        {
            // Coger el usuario que haya seleccionado
            string usuSelecc = getUsuSinLabel(this.usuarioDropdown.options[this.usuarioDropdown.value].text);

            this.panelIDPPField.text = "";

            // Bloquea la interacción de estos campos hasta que se ha actualizado los paneles visibles en los campos
            this.usuarioDropdown.interactable = false;
            this.panelIDDropdown.interactable = false;
            this.estadoPP.color = Color.black;
            this.estadoPP.text = "Actualizando lista de paneles visibles de " + usuSelecc;


            // Marca o desmarca si era favorito o no el usuario y por tanto iría a la cabeza de la lista y tendría el simbolito
            if (this.usuarioDropdown.value == 0)
            {
                // Al Bralelia siempre se le pone como favorito y no se puede desmarcar
                this.usuFavoritoToggle.isOn = true;
                // Index 0 holds the daily user because of the ordering in pulsarClassic, so the
                // toggle is forced on and locked there.
                this.usuFavoritoToggle.interactable = false;
            }
            else
            {
                // Si no tiene imagen, es que no es favorito
                if (this.usuarioDropdown.options[this.usuarioDropdown.value].image == null)
                {
                    // Whether the option has an image is how favourites are marked in the list;
                    // usuFavoritoToggleCambiado sets or clears it.
                    this.usuFavoritoToggle.isOn = false;
                }
                else
                {
                    this.usuFavoritoToggle.isOn = true;
                }
                this.usuFavoritoToggle.interactable = true;
            }
            // Guarda el valor mostrado para detectar después si el usuario lo cambia
            this.usuFavoritoValorAlmacenado = this.usuFavoritoToggle.isOn;

            // Actualizar los paneles de dicho usuario
            this.pulsadoLogin = 5;
            // State 5 until the chained coroutines finish and set 6.
            StartCoroutine(this.obtenerPaneles(usuSelecc, true));
        }
    }

    public void usuFavoritoToggleCambiado()
    {
        // Si no es el primer usuario de la lista y ha cambiado el valor, lo aplica
        if (this.usuarioDropdown.value != 0 && this.usuFavoritoToggle.isOn != this.usuFavoritoValorAlmacenado)
        {
            // Adding appends "name,". Removing puts a "," in front so the first entry can match,
            // replaces ",name," with "," and drops the extra leading comma. Example: "ana,luis,"
            // minus "ana" → ",ana,luis," → ",luis," → "luis,".
            string usuFavoritos = PlayerPrefs.GetString("usuFavoritos", "");
            string usuSelecc = getUsuSinLabel(this.usuarioDropdown.options[this.usuarioDropdown.value].text);
            
            if (this.usuFavoritoToggle.isOn)
            {
                usuFavoritos += usuSelecc + ",";
                // The option's image is updated so the favourite mark follows the toggle without
                // rebuilding the list.
                this.usuarioDropdown.options[this.usuarioDropdown.value].image = this.favoritoImagen;
            }
            else
            {
                usuFavoritos = ("," + usuFavoritos).Replace("," + usuSelecc + ",", ",").Substring(1);
                this.usuarioDropdown.options[this.usuarioDropdown.value].image = null;
            }

            PlayerPrefs.SetString("usuFavoritos", usuFavoritos);
            // Synced so that a repeated event carrying the same value does not write the list
            // again.
            this.usuFavoritoValorAlmacenado = this.usuFavoritoToggle.isOn;
        }
    }

    public void pulsarObtenerPanelPersonalizado()
    {
        // Looks the ID up in paneles for the selected user. On a match it sets state 9 and Update
        // loads the panel on the next frame.
        obtenerPanel(this.panelIDPPField.text, getUsuSinLabel(this.usuarioDropdown.options[this.usuarioDropdown.value].text));
    }

    public void pulsarRegistrarPanelPersonalizado()
    {
        // Comprobar que si no está vacía el ID y se intenta crear nuevo panel, que cumpla las condiciones de formato
        if (!this.panelIDRegistrarPPField.text.Equals(""))
        {
            // IDs must be digits, a '-', then exactly two digits, and "-00" is refused. Example:
            // "123-05" passes, while "123-00" and "123-5" are refused. An empty ID skips this
            // check and gets an automatic one.
            Regex permitidos = new Regex(NUMEROS_PERMITIDOS, RegexOptions.IgnoreCase);
            Match permitidosMatch = permitidos.Match(this.panelIDRegistrarPPField.text);
            if (!permitidosMatch.Success || (permitidosMatch.Success && this.panelIDRegistrarPPField.text.Substring(this.panelIDRegistrarPPField.text.IndexOf('-')).Equals("-00")))
            {
                this.estadoPP.color = new Color(0.75f, 0f, 0f);
                this.estadoPP.text = "ID del panel a registrar no sigue el formato de hasta 8 números + guión + 2 números mayores o iguales que '01'";
                return;
            }
        }

        // Comprobar que el panel no está vacío
        if (this.pulsadoRegistrar != 1 && this.panelPPField.text.Equals(""))
        {
            // An empty panel text is an error except while confirming (pulsadoRegistrar 1), where
            // it means that the panel should be deleted.
            this.estadoPP.color = new Color(0.75f, 0f, 0f);
            this.estadoPP.text = "Campo del panel está vacío";

            this.pulsadoLogin = 4;
            this.pulsadoRegistrar = -1;

            this.registrarPPButton.interactable = true;
            this.entrarPPButton.interactable = true;
        }
        else
        {
            // Para hacer la comprobación de que no existe ese Registrar y sea null para registrar normal
            // sino para confirmar que se va a sobreescribir
            if (this.pulsadoRegistrar == -1)
            {
                // First press: the user's own panels are refetched without game status.
                // obtenerPaneles then sets state 6, and Update runs comprobarORegistrarPanel with
                // pulsadoRegistrar 0.
                this.pulsadoRegistrar = 0;
                this.pulsadoLogin = 5;
                // Se obtienen de nuevo los paneles sólo de este usuario que ha iniciado sesión
                StartCoroutine(this.obtenerPaneles(this.init.usuarioName, false));
            }
            else if (this.pulsadoRegistrar == 1 && this.IDPanel.Equals(this.panelIDRegistrarPPField.text))
            {
                // Si se quiere borrar por tener vacío el panel
                if(this.panelPPField.text.Equals("")) {
                    // Deleting chains eliminarPanel and then resetearPartidas with continuar
                    // false, which reports the deletion and returns to state 4.
                    StartCoroutine(this.eliminarPanel(this.init.usuarioName, this.IDPanel));
                }
                else
                {
                    // An unchanged panel text keeps existing games. A changed text also resets the
                    // panel's games before it is loaded.
                    if (this.panel.Equals(this.panelPPField.text))
                    {
                        // Sobreescribe el panel sin resetear las partidas
                        StartCoroutine(this.registrarPanel(true, false));
                    }
                    else
                    {
                        // Sobreescribe el panel y resetea las partidas porque el panel ha cambiado
                        StartCoroutine(this.registrarPanel(true, true));
                    }
                }
                
            }
            else
            {
                // The ID changed while waiting for confirmation. pulsadoLogin is still 6 from the
                // earlier load, so on the next frame comprobarORegistrarPanel checks the new ID
                // against the paneles already loaded.
                this.pulsadoRegistrar = 0;
            }

            // Both buttons stay disabled until the started step re-enables them:
            // comprobarORegistrarPanel (when it finds an existing ID or the daily limit is
            // reached), registrarPanel, resetearPartidas or eliminarPanel.
            this.registrarPPButton.interactable = false;
            this.entrarPPButton.interactable = false;
        }
    }

    private void obtenerPanel(string ID, string usuario)
    {
        // Does nothing while paneles is null, that is, while a panel request is still pending.
        if (this.paneles != null)
        {
            // Cleared first, so a failed search leaves no earlier panel selected.
            this.UsuarioPanel = "";
            this.IDPanel = "";
            this.panel = "";
            this.pista = "";
            for (int x = 0; x < this.paneles.Length; x++)
            {
                string[] pan = this.paneles[x];
                if (pan[0].Equals(ID) && pan[1].Equals(usuario))
                {
                    this.IDPanel = pan[0];
                    this.UsuarioPanel = pan[1];
                    this.pista = pan[2];
                    this.panel = pan[3];

                    // State 9 makes Update hand these four values to init.Setup on the next frame.
                    this.pulsadoLogin = 9;
                    return;
                }
            }

            this.estadoPP.color = new Color(0.75f, 0f, 0f);
            this.estadoPP.text = "No existe ese panel o usuario";
        }
    }

    /// <summary>
    /// Sends only the name. The on-screen message does not reveal whether the user exists; the code
    /// arrives by email.
    /// </summary>
    private IEnumerator recuperarUsuario() {
        WWWForm form = new WWWForm();
        form.AddField("secretoKey", loginScript.secretoKey);
        form.AddField("usuario", this.usuarioField.text);

        UnityWebRequest hs_post = UnityWebRequest.Post(this.recuperarUsuarioURL, form);
        yield return hs_post.SendWebRequest();
        
        // On error, pulsadoRecuperacion goes back to -1 so that the button starts over.
        if (hs_post.error != null)
        {
            this.estadoTexto.color = new Color(0.75f, 0f, 0f);
            this.estadoTexto.text = "Error recuperando la contraseña del usuario";

            this.pulsadoRecuperacion = -1;
        }
        else
        {
            this.estadoTexto.color = Color.black;
            this.estadoTexto.text = "Si Usuario existe, se habrá enviado un email con un código.";

            // The password field turns into a 6-character code entry, matching
            // calcularRecuperacion's length. Conectar is disabled so that login cannot run while
            // the field holds the code.
            this.passwordLabel.text = "Código Email:";
            this.passwordField.characterLimit = 6;
            this.passwordField.placeholder.GetComponent<Text>().text = "(máx. 6 caracteres, válido 24 horas)";
            this.passwordField.text = "";

            this.conectarButton.interactable = false;
            this.pulsadoRecuperacion = 0;
        }
    }

    /// <summary>
    /// A new random salt is made on every change, and the new hash and salt replace the stored pair
    /// under init.usuarioName.
    /// </summary>
    private IEnumerator cambiarContrasena()
    {
        byte[] salt = CreateSalt();
        
        // Hash de la nueva contraseña con un salt nuevo
        string newHash = CreateHash(this.passwordField.text, salt);
        string saltBase64 = Base64Encode(salt);

        WWWForm form = new WWWForm();
        form.AddField("secretoKey", loginScript.secretoKey);
        form.AddField("usuario", this.init.usuarioName);
        form.AddField("hash", newHash);
        form.AddField("salt", saltBase64);

        UnityWebRequest hs_post = UnityWebRequest.Post(this.cambiarContrasenaURL, form);
        yield return hs_post.SendWebRequest();

        // Only errors are reported here; pulsarRecuperacion showed the success text before
        // starting this request.
        if (hs_post.error != null)
        {
            this.estadoTexto.color = new Color(0.75f, 0f, 0f);
            this.estadoTexto.text = "Error cambiando la contraseña del usuario";
        }
    }

    private IEnumerator registrarUsuario() {
        // In the registration layout the usuario field holds the email. The name comes from
        // init.usuarioName, set when the unknown name was detected.
        string email = this.usuarioField.text;

        byte[] salt = CreateSalt();
        string hash = CreateHash(this.passwordField.text, salt);
        string saltBase64 = Base64Encode(salt);


        WWWForm form = new WWWForm();
        form.AddField("secretoKey", loginScript.secretoKey);
        form.AddField("usuario", this.init.usuarioName);
        form.AddField("hash", hash);
        form.AddField("salt", saltBase64);
        form.AddField("email", email);

        var hs_post = UnityWebRequest.Post(this.registrarUsuariosURL, form);
        yield return hs_post.SendWebRequest();
        
        if (hs_post.error != null)
        {
            this.estadoTexto.color = new Color(0.75f, 0f, 0f);
            this.estadoTexto.text = "Error registrando el usuario";

        }
        
        // Permite otro inicio de nueva conexión
        this.pulsadoLogin = -1;
        // pulsadoLogin is set back to -1 (just above) and recovery re-enabled whether or not the
        // request failed, so the user can log in with the new account or try again.
        this.recuperarButton.interactable = true;
    }

    public IEnumerator obtenerUsuarios() {
        // Cleared before the request so that comprobarORegistrarLogin keeps waiting instead of
        // using an older list.
        this.usuarios = null;

        WWWForm form = new WWWForm();
        form.AddField("secretoKey", loginScript.secretoKey);

        var hs_get = UnityWebRequest.Post(this.obtenerUsuariosURL, form);
        yield return hs_get.SendWebRequest();
        
        if (hs_get.error != null)
        {
            this.estadoTexto.color = new Color(0.75f, 0f, 0f);
            this.estadoTexto.text = "Error obteniendo usuarios: " + hs_get.error;

            this.recuperarButton.interactable = true;
            this.pulsadoLogin = -1;
        }
        else
        {
            // The first and last '¬' pieces are discarded; rows are pieces 1 to Length−2. Example:
            // "h¬r1¬r2¬t" splits into 5 pieces and gives 3 rows, and "h¬" gives 2 pieces and 0
            // rows.
            string[] filas = hs_get.downloadHandler.text.Split(new[] { '¬' });
            if (filas.Length > 1)
            {
                this.usuarios = new string[filas.Length - 2][];

                for (int x = 1; x < filas.Length - 1; x++)
                {
                    // Each row's '|' fields are copied in order, so the column positions described
                    // at usuarios come straight from the server reply.
                    string[] atributos = filas[x].Split(new[] { '|' });
                    usuarios[x - 1] = new string[atributos.Length];
                    for (int y = 0; y < atributos.Length; y++)
                    {
                        this.usuarios[x - 1][y] = atributos[y];
                    }
                }
            }
            else
            {
                this.usuarios = new string[0][];
            }
        }
    }

    // obtenerPartidasFinalizadasTambien = true para marcar además con distinto icono los paneles que el usuario
    // con el que se ha hecho login ha empezado o resuelto
    private IEnumerator obtenerPaneles(string panelesDelUsuario, bool obtenerPartidasFinalizadasTambien)
    {
        // Both caches are reset together, so the panel dropdown is rebuilt only from this reply.
        this.paneles = null;
        this.panelesResueltos.Clear();

        // The panel dropdown is refilled only by obtenerPartidasFinalizadas; a call with the flag
        // false leaves it empty.
        this.panelIDDropdown.ClearOptions();

        WWWForm form = new WWWForm();
        form.AddField("secretoKey", loginScript.secretoKey);

        // Devuelve solo los paneles si panelesDelUsuario no es nulo sino devuelve todos
        if (panelesDelUsuario != null)
        {
            // Without buscarPorUsuario the endpoint is asked for every panel. Every call made in
            // this class passes a user.
            form.AddField("buscarPorUsuario", panelesDelUsuario);
        }

        var hs_get = UnityWebRequest.Post(this.obtenerPanelesURL, form);
        yield return hs_get.SendWebRequest();
        
        if (hs_get.error != null)
        {
            this.estadoPP.color = new Color(0.75f, 0f, 0f);
            this.estadoPP.text = "Error obteniendo paneles: " + hs_get.error;

            // On error the screen goes back to connected (4) and Classic is re-enabled.
            this.pulsadoLogin = 4;
            this.classicButton.interactable = true;
        }
        else
        {
            string[] filas = hs_get.downloadHandler.text.Split(new[] { '¬' });
            if (filas.Length > 1)
            {
                // Rows are parsed with the same '¬'/'|' layout and edge cases as obtenerUsuarios.
                this.paneles = new string[filas.Length - 2][];

                for (int x = 1; x < filas.Length - 1; x++)
                {
                    string[] atributos = filas[x].Split(new[] { '|' });
                    this.paneles[x - 1] = new string[atributos.Length];

                    for (int y = 0; y < atributos.Length; y++)
                    {
                        this.paneles[x - 1][y] = atributos[y];
                    }

                    // Almacena los paneles con los ids en el Dictionary mientras se obtienen los paneles para no
                    // tener que recorrer 2+ veces
                    if (panelesDelUsuario.Equals(this.init.usuarioName))
                    {
                        // Codes in panelesResueltos: 0b000 public, 0b011 hidden, 0b001 started,
                        // 0b010 solved. The logged-in user's own panels are all kept, with hidden
                        // ones marked 0b011; for another user only visible panels ("1" in the last
                        // field) go in.
                        if (atributos[atributos.Length - 1].Equals("1"))
                        {
                            this.panelesResueltos.Add(atributos[0], 0b000);
                        }
                        else
                        {
                            this.panelesResueltos.Add(atributos[0], 0b011);
                        }
                    }
                    else if (atributos[atributos.Length - 1].Equals("1"))
                    {
                        this.panelesResueltos.Add(atributos[0], 0b000);
                    }
                }


                // Se buscan las partidas que están resueltas o empezadas en la BBDD
                if (obtenerPartidasFinalizadasTambien)
                {
                    // With game status requested, obtenerPartidasFinalizadas fills the dropdown
                    // and sets state 6.
                    if (panelesDelUsuario != null)
                    {
                        StartCoroutine(this.obtenerPartidasFinalizadas(this.init.usuarioName, panelesDelUsuario));
                    }
                }
                else
                {
                    // Without game status (the save check), state 6 is set here and Update moves
                    // on to comprobarORegistrarPanel.
                    this.estadoPP.color = Color.black;
                    this.estadoPP.text = "Paneles públicos de " + panelesDelUsuario + " cargados";

                    this.usuarioDropdown.interactable = true;
                    this.panelIDDropdown.interactable = true;
                    this.classicButton.interactable = true;

                    this.pulsadoLogin = 6;
                }
            }
            else
            {
                // No rows: an empty array rather than null, so obtenerPanel and
                // comprobarORegistrarPanel see "no panels" instead of "still loading".
                this.paneles = new string[0][];

                this.estadoPP.color = Color.black;
                this.estadoPP.text = "Paneles públicos de " + panelesDelUsuario + " cargados";

                this.usuarioDropdown.interactable = true;
                this.panelIDDropdown.interactable = true;
                this.classicButton.interactable = true;

                this.pulsadoLogin = 6;
            }
        }
    }  

    private IEnumerator obtenerPartidasFinalizadas(string usuarioResolvedor, string panelesDelUsuario)
    {
        WWWForm form = new WWWForm();
        form.AddField("secretoKey", loginScript.secretoKey);
        form.AddField("panel_ID", "");
        form.AddField("usuario_panel", panelesDelUsuario);
        form.AddField("usuario_main", usuarioResolvedor);

        // The endpoint comes from init.hall. The games are those of usuarioResolvedor (the
        // logged-in user) on panels owned by panelesDelUsuario.
        var hs_get = UnityWebRequest.Post(this.init.hall.obtenerPartidasURL, form);
        yield return hs_get.SendWebRequest();
        
        if (hs_get.error != null)
        {
            this.estadoPP.color = new Color(0.75f, 0f, 0f);
            this.estadoPP.text = "Error obteniendo Partidas finalizadas: " + hs_get.error;

            this.pulsadoLogin = 4;
            this.classicButton.interactable = true;
        }
        else
        {
            string[] filas = hs_get.downloadHandler.text.Split(new[] { '¬' });
            // Each row gives [0] the panel ID and [1] "0" for a game still in progress or another
            // value for a solved one. The indexer adds or overwrites, so game status replaces the
            // visibility code, and a game whose panel was not listed still gets an entry.
            for (int x = 1; x < filas.Length - 1; x++)
            {
                string[] atributos = filas[x].Split(new[] { '|' });

                if (!atributos[1].Equals("0"))
                {
                    // Si no tiene '0' la partida está resuelta
                    this.panelesResueltos[atributos[0]] = 0b010;
                }
                else
                {
                    // Si tiene '0' es que es una partida en la tabla porque se ha empezado y aún sigue en juego
                    this.panelesResueltos[atributos[0]] = 0b001;
                }
            }
            // Each code becomes an option with its sprite: solved, started or hidden. Plain public
            // panels get no image.
            List<Dropdown.OptionData> data = new List<Dropdown.OptionData>();

            // Pasa la lista de la memoria a Dropdown Panel
            foreach (KeyValuePair<string, byte> partidaEstado in this.panelesResueltos)
            {
                Dropdown.OptionData nuevo;
                if(partidaEstado.Value == 0b010)
                {
                    nuevo = new Dropdown.OptionData(partidaEstado.Key, this.solucionadoImagen);
                }
                else if ( partidaEstado.Value == 0b001)
                {
                    nuevo = new Dropdown.OptionData(partidaEstado.Key, this.empezadoImagen);
                }
                else if (partidaEstado.Value == 0b011)
                {
                    nuevo = new Dropdown.OptionData(partidaEstado.Key, this.ocultoImagen);
                }
                else
                {
                    nuevo = new Dropdown.OptionData(partidaEstado.Key);
                }

                data.Add(nuevo);
            }

            this.panelIDDropdown.AddOptions(data);
            // Pre-fills the ID field with the first option so that the enter button has a value
            // straight away.
            if (this.panelIDDropdown.options.Count > 0)
            {
                this.panelIDPPField.text = this.panelIDDropdown.options[0].text;
            }

            this.estadoPP.color = Color.black;
            this.estadoPP.text = "Paneles públicos de " + panelesDelUsuario + " cargados";
        }

        // Runs on success and on error alike: the controls are unlocked and state 6 is set.
        this.usuarioDropdown.interactable = true;
        this.panelIDDropdown.interactable = true;
        this.classicButton.interactable = true;

        this.pulsadoLogin = 6;
    }

    private IEnumerator registrarPanel(bool rewrite, bool fullReset)
    {
        this.estadoPP.color = Color.black;
        this.estadoPP.text = "Registrando el panel...";

        // Reset at the start so that the next press of the register button begins a fresh check,
        // whatever the outcome of this request.
        this.pulsadoRegistrar = -1;

        this.UsuarioPanel = this.init.usuarioName;
        // The "Pista: " prefix is stored as part of the hint; comprobarORegistrarPanel strips it
        // when it fills the form.
        this.pista = "Pista: " + this.pistaPPField.text;
        this.panel = this.panelPPField.text;

        WWWForm form = new WWWForm();
        form.AddField("secretoKey", loginScript.secretoKey);
        form.AddField("usuario", this.UsuarioPanel);
        form.AddField("panel_ID", this.IDPanel);
        form.AddField("pista", this.pista);
        form.AddField("panel", this.panel);
        if (this.visibilidadToggle.isOn)
        {
            form.AddField("visibilidad", "1");
        }
        else
        {
            form.AddField("visibilidad", "0");
        }
        // rewrite=1 is sent only when overwriting after confirmation; new panels send no such
        // field.
        if (rewrite)
        {
            form.AddField("rewrite", "1");
        }

        var hs_post = UnityWebRequest.Post(this.registrarPanelesURL, form);
        yield return hs_post.SendWebRequest();
        
        if (hs_post.error != null)
        {
            this.estadoPP.color = new Color(0.75f, 0f, 0f);
            this.estadoPP.text = "Error registrando el panel";

            this.registrarPPButton.interactable = true;
            this.entrarPPButton.interactable = true;
        }
        else
        {
            // A changed panel sets state 8, which Update ignores, until resetearPartidas finishes
            // with continuar true and sets 9.
            if(fullReset)
            {
                // Si ha cambiado el panel, se resetean las partidas antes de cargarlo
                StartCoroutine(this.resetearPartidas(this.UsuarioPanel, this.IDPanel, true));

                this.pulsadoLogin = 8;
            }
            else
            {
                // State 9 makes Update load the panel that was just saved, using the fields set
                // above.
                this.pulsadoLogin = 9;

                this.registrarPPButton.interactable = true;
                this.entrarPPButton.interactable = true;
            }
        }

        
    }

    /// <summary>
    /// continuar true is the overwrite path and goes on to load the panel (state 9). False is the
    /// delete path, which reports the deletion and returns to state 4.
    /// </summary>
    private IEnumerator resetearPartidas(string usuPanel, string idPanel, bool continuar)
    {
        this.estadoPP.color = Color.black;
        this.estadoPP.text = "Reseteando las partidas...";

        WWWForm form = new WWWForm();
        form.AddField("secretoKey", loginScript.secretoKey);
        form.AddField("usuario_panel", usuPanel);
        form.AddField("panel_ID", idPanel);

        var hs_post = UnityWebRequest.Post(this.resetearPartidasURL, form);
        yield return hs_post.SendWebRequest();

        if (hs_post.error != null)
        {
            this.estadoPP.color = new Color(0.75f, 0f, 0f);
            this.estadoPP.text = "Error reseteando las partidas";

            this.pulsadoLogin = 4;
        }
        else
        {
            if (continuar)
            {
                this.pulsadoLogin = 9;
            }
            else
            {
                this.estadoPP.color = Color.black;
                this.estadoPP.text = "Panel '" + idPanel + "' de '" + usuPanel + "' eliminado";
                this.pulsadoLogin = 4;
            }
        }

        // Runs on every outcome, so the panel buttons always come back after a reset.
        this.registrarPPButton.interactable = true;
        this.entrarPPButton.interactable = true;
    }

    /// <summary>
    /// Deletion is two requests: this one removes the panel, and on success resetearPartidas
    /// (continuar false) clears its games and reports the result.
    /// </summary>
    private IEnumerator eliminarPanel(string usuPanel, string idPanel)
    {
        this.estadoPP.color = Color.black;
        this.estadoPP.text = "Eliminando el panel...";
        this.pulsadoRegistrar = -1;

        WWWForm form = new WWWForm();
        form.AddField("secretoKey", loginScript.secretoKey);
        form.AddField("usuario_panel", usuPanel);
        form.AddField("panel_ID", idPanel);

        var hs_post = UnityWebRequest.Post(this.eliminarPanelURL, form);
        yield return hs_post.SendWebRequest();

        if (hs_post.error != null)
        {
            this.estadoPP.color = new Color(0.75f, 0f, 0f);
            this.estadoPP.text = "Error eliminando el panel";
            this.pulsadoLogin = 4;

            this.registrarPPButton.interactable = true;
            this.entrarPPButton.interactable = true;
        }
        else
        {
            // Only on success; on error the chain stops here with state 4 and the buttons
            // re-enabled.
            StartCoroutine(this.resetearPartidas(usuPanel, idPanel, false));
        }
    }
}
