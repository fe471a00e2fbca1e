using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The game as the start joins it, with the web service stand-in on a free port of this machine.
public class Juego : IDisposable
{
    public Servidor servidor;
    public string url;
    StringWriter salida = new StringWriter();
    Consola consola;

    public Juego()
    {
        TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
        libre.Start();
        int puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
        libre.Stop();
        servidor = Servidor.iniciar(puerto);
        url = "http://127.0.0.1:" + puerto;
        Console.SetOut(salida);
        Consola.relojReal = false;
        reiniciar();
    }

    // A new session of the game against the same web service.
    public void reiniciar()
    {
        Escena.construir(url);
        consola = new Consola(salida);
        consola.ejecutar("");
    }

    public void Dispose()
    {
        servidor.parar();
    }

    // Runs the typed lines; returns what they printed.
    public string escribir(params string[] lineas)
    {
        int desde = salida.GetStringBuilder().Length;
        foreach (string linea in lineas)
        {
            consola.ejecutar(linea);
        }
        return salida.ToString().Substring(desde);
    }

    public bool sigue(string linea) => consola.ejecutar(linea);

    public static T de<T>(string objeto) => Motor.Raices.SelectMany(Consola.componentes).OfType<T>()
        .First(c => (c as Component).gameObject.name == objeto);

    public static string texto(string objeto) => de<UnityEngine.UI.Text>(objeto).text;
    public static inicialScript init => de<inicialScript>("botonCamHall");
    public static string tablero => Consola.Tablero(init.panel);

    // A form posted to the web service, as another player's game would.
    public string publicar(string ruta, params string[] campos)
    {
        var pares = campos.Select(c => c.Split('=', 2)).Select(c => new System.Collections.Generic.KeyValuePair<string, string>(c[0], c[1]))
            .Prepend(new System.Collections.Generic.KeyValuePair<string, string>("secretoKey", loginScript.secretoKey));
        return new HttpClient().PostAsync(url + "/" + ruta, new FormUrlEncodedContent(pares)).Result.Content.ReadAsStringAsync().Result;
    }

    public void registrar(string usuario, string password = "secreto1")
    {
        escribir("usuarioField.text " + usuario, "passwordField.text " + password, "login.pulsarConectar",
            "usuarioField.text " + usuario + "@correo.es", "passwordField.text " + password, "login.pulsarConectar");
    }

    public string conectar(string usuario, string password = "secreto1")
    {
        return escribir("usuarioField.text " + usuario, "passwordField.text " + password, "login.pulsarConectar");
    }

    // Registers, logs in, writes a panel and enters its room.
    public void jugar(string panel, string usuario = "ana")
    {
        registrar(usuario);
        conectar(usuario);
        escribir("login.pulsarClassic", "pistaPPField.text Pista", "panelPPField.text " + panel, "login.pulsarRegistrarPanelPersonalizado");
    }

    // Registers, logs in and enters the daily user's panel shown first.
    public void entrar(string usuario = "ana")
    {
        registrar(usuario);
        conectar(usuario);
        escribir("login.pulsarClassic", "login.pulsarObtenerPanelPersonalizado");
    }

    public void panelDiario(string id, string panel)
    {
        publicar("registrarUsuarios", "usuario=diario", "hash=h", "salt=s", "email=e");
        publicar("registrarPaneles", "usuario=diario", "panel_ID=" + id, "pista=Pista: P", "panel=" + panel, "visibilidad=1");
    }

    // Ready, so the game starts, and the first segment settles.
    public void empezar()
    {
        escribir("botonCamHall.pulsarStart", "esperar 2");
    }

    public static quesitoScript bajoElIndicador => init.indicador.quesos[init.ruleta.GetComponent<sensorScript>().actual];

    // Turns the wheel so that a segment of that type, not the last one, stops under the pointer.
    public void girarA(quesitoScript.TiposQueso tipo)
    {
        quesitoScript[] quesos = init.indicador.quesos;
        int i = Array.FindIndex(quesos, q => q.TipoQueso == tipo && q != bajoElIndicador);
        Assert.True(i >= 0);
        init.ruleta.transform.eulerAngles = new Vector3(0, 0, -(i + 0.5f) * 360 / quesos.Length);
        escribir("esperar 2");
    }
}
