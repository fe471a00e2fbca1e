// Stand-in for the game's web service (the URLs of loginScript and hallScript): users, panels and
// games in memory, on 127.0.0.1. The port comes from the first argument or SERVIDOR_PUERTO (8090),
// the key from SERVIDOR_SECRETO and the current version from SERVIDOR_VERSION. The recovery e-mail
// is printed to the console.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

/// <summary>
/// Serves each request from one background thread and reads the body as form fields. Every route
/// except the version check by GET needs secretoKey. A missing field, an unknown route or any other
/// exception gives status 400 with the exception message. List replies are rows made by lista, with
/// columns joined by "|". Partidas are keyed by panel owner, panel, user and room; save modes 1 and
/// 2 update every row of the room, and mode 2 also computes the score.
/// </summary>
public class Servidor
{
    class Partida
    {
        public string usuarioPanel, panelID, usuarioMain, sala, salaPropietario, tiempoInicio, tiempoFin = "";
        public string vocales = "", consonantes = "", wilds = "0,0,0,0,0", pistas = "", companeros = "", puntos = "0";
    }

    public string secreto = Environment.GetEnvironmentVariable("SERVIDOR_SECRETO") ?? "YOUR_SECRET_KEY";
    public string version = Environment.GetEnvironmentVariable("SERVIDOR_VERSION") ?? "1.0";
    // Los códigos que se habrían enviado por email
    public List<string> correos = new List<string>();
    // usuario -> { usuario, hash, salt, email }
    Dictionary<string, string[]> usuarios = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
    // { panel_ID, usuario, pista, panel, visibilidad }
    List<string[]> paneles = new List<string[]>();
    List<Partida> partidas = new List<Partida>();
    HttpListener escucha = new HttpListener();

    static void Main(string[] args)
    {
        int puerto = int.Parse(args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("SERVIDOR_PUERTO") ?? "8090");
        iniciar(puerto);
        Console.WriteLine("Servicio web en http://127.0.0.1:" + puerto + "/");
        Thread.Sleep(Timeout.Infinite);
    }

    public static Servidor iniciar(int puerto)
    {
        Servidor s = new Servidor();
        s.escucha.Prefixes.Add("http://127.0.0.1:" + puerto + "/");
        s.escucha.Start();
        new Thread(s.escuchar) { IsBackground = true }.Start();
        return s;
    }

    public void parar()
    {
        escucha.Close();
    }

    void escuchar()
    {
        while (escucha.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = escucha.GetContext(); } catch (Exception) { return; }
            string cuerpo = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
            string texto;
            try
            {
                lock (this) { texto = responder(ctx.Request.Url.AbsolutePath.Trim('/'), HttpUtility.ParseQueryString(cuerpo), ctx.Request.HttpMethod); }
                ctx.Response.StatusCode = 200;
            }
            catch (Exception e)
            {
                texto = e.Message;
                ctx.Response.StatusCode = 400;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(texto);
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }
    }

    static string campo(NameValueCollection f, string nombre) => f[nombre] ?? throw new ArgumentException("Falta " + nombre);

    // Filas separadas por '¬', con un elemento vacío al principio y al final
    static string lista(IEnumerable<string> filas) => "¬" + string.Concat(filas.Select(fila => fila + "¬"));

    string responder(string ruta, NameValueCollection f, string metodo)
    {
        if (metodo == "GET" && ruta == "comprobarActualizacion") { return version; }
        if (campo(f, "secretoKey") != secreto) { throw new ArgumentException("Clave incorrecta"); }
        switch (ruta)
        {
            case "registrarUsuarios":
                if (usuarios.ContainsKey(campo(f, "usuario"))) { throw new ArgumentException("Usuario ya existe"); }
                usuarios[f["usuario"]] = new[] { f["usuario"], campo(f, "hash"), campo(f, "salt"), campo(f, "email") };
                return "";
            case "obtenerUsuarios":
                return lista(usuarios.Values.Select(u => u[0] + "|" + u[1] + "|" + u[2] + "|" + paneles.Count(p => p[1] == u[0] && p[4] == "1")));
            case "cambiarContrasena":
                string[] usu = usuarios[campo(f, "usuario")];
                usu[1] = campo(f, "hash");
                usu[2] = campo(f, "salt");
                return "";
            case "recuperarUsuario":
                if (usuarios.TryGetValue(campo(f, "usuario"), out string[] recuperado))
                {
                    string codigo = codigoRecuperacion(recuperado[1]);
                    correos.Add(codigo);
                    Console.WriteLine("Email a " + recuperado[3] + ": código " + codigo);
                }
                return "";
            case "registrarPaneles":
                string[] existente = paneles.Find(p => p[0] == campo(f, "panel_ID") && p[1] == campo(f, "usuario"));
                if (existente != null && f["rewrite"] != "1") { throw new ArgumentException("Panel ya existe"); }
                paneles.Remove(existente);
                paneles.Add(new[] { f["panel_ID"], f["usuario"], campo(f, "pista"), campo(f, "panel"), campo(f, "visibilidad") });
                return "";
            case "obtenerPaneles":
                return lista(paneles.Where(p => f["buscarPorUsuario"] == null || p[1] == f["buscarPorUsuario"]).Select(p => string.Join("|", p)));
            case "eliminarPanel":
                paneles.RemoveAll(p => p[1] == campo(f, "usuario_panel") && p[0] == campo(f, "panel_ID"));
                return "";
            case "resetearPartidas":
                partidas.RemoveAll(p => p.usuarioPanel == campo(f, "usuario_panel") && p.panelID == campo(f, "panel_ID"));
                return "";
            case "registrarPartidas":
                registrarPartida(f);
                return "";
            case "obtenerPartidas":
                if (campo(f, "panel_ID") == "")
                {
                    return lista(partidas.Where(p => p.usuarioPanel == campo(f, "usuario_panel") && p.usuarioMain == campo(f, "usuario_main")).Select(p => p.panelID + "|" + p.puntos));
                }
                return lista(partidas.Where(p => p.usuarioPanel == campo(f, "usuario_panel") && p.panelID == f["panel_ID"])
                    .OrderBy(p => p.tiempoFin == "").ThenByDescending(p => double.Parse(p.puntos, CultureInfo.InvariantCulture))
                    .Select(p => string.Join("|", p.usuarioMain, p.companeros, p.sala, p.salaPropietario, p.tiempoInicio, p.tiempoFin, p.vocales, p.consonantes, p.puntos, p.wilds, p.pistas)));
        }
        throw new ArgumentException("No existe " + ruta);
    }

    // Como loginScript.calcularRecuperacion: 6 caracteres del hash desde la posición 2, saltando
    // el primero de {5, 3, 2, 1} que divide al día del mes
    static string codigoRecuperacion(string hash)
    {
        int salto = new[] { 5, 3, 2, 1 }.First(m => DateTime.Today.Day % m == 0);
        return string.Concat(Enumerable.Range(0, 6).Select(x => hash[2 + x * salto]));
    }

    void registrarPartida(NameValueCollection f)
    {
        string modo = campo(f, "modoGuardado");
        Partida propia = partidas.Find(p => p.usuarioPanel == campo(f, "usuario_panel") && p.panelID == campo(f, "panel_ID")
            && p.usuarioMain == campo(f, "usuario_main") && p.sala == campo(f, "sala"));
        if (propia == null)
        {
            propia = new Partida { usuarioPanel = f["usuario_panel"], panelID = f["panel_ID"], usuarioMain = f["usuario_main"], sala = f["sala"],
                salaPropietario = campo(f, "sala_propietario"), tiempoInicio = campo(f, "tiempo_inicio") };
            partidas.Add(propia);
        }
        // Los modos 1 y 2 valen para toda la sala, que comparte el panel
        List<Partida> filas = modo == "0" ? new List<Partida> { propia }
            : partidas.Where(p => p.usuarioPanel == propia.usuarioPanel && p.panelID == propia.panelID && p.sala == propia.sala).ToList();
        string puntos = null;
        if (modo == "2")
        {
            DateTime inicio = DateTime.ParseExact(propia.tiempoInicio, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            DateTime fin = DateTime.ParseExact(campo(f, "tiempo_fin"), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            int posicion = 1 + partidas.Where(p => p.usuarioPanel == propia.usuarioPanel && p.panelID == propia.panelID && p.tiempoFin != "")
                .Select(p => p.sala).Distinct().Count();
            double tiempo = double.Parse(campo(f, "puntos_tiempo"), CultureInfo.InvariantCulture);
            if (tiempo == -1) { tiempo = Math.Sqrt((fin - inicio).TotalMinutes); }
            double companero = f["puntos_companero"] != null ? double.Parse(f["puntos_companero"], CultureInfo.InvariantCulture)
                : Math.Sqrt(campo(f, "companeros").Split(',', StringSplitOptions.RemoveEmptyEntries).Length);
            puntos = ((1.0 / posicion + 1.0 / tiempo + 1.0 / companero) * 100).ToString("0.00", CultureInfo.InvariantCulture);
        }
        foreach (Partida p in filas)
        {
            p.vocales = f["vocales_adivinadas"] ?? p.vocales;
            p.consonantes = f["consonantes_adivinadas"] ?? p.consonantes;
            p.wilds = f["wilds"] ?? p.wilds;
            p.pistas = f["wilds_pistas"] ?? p.pistas;
            if (puntos != null)
            {
                p.companeros = f["companeros"];
                p.tiempoFin = f["tiempo_fin"];
                p.puntos = puntos;
            }
        }
    }
}
