using System.Linq;
using UnityEngine.UI;
using Xunit;
using static Juego;

public class LoginTests
{
    [Fact]
    public void actualizacionAlEmpezarYPorBoton()
    {
        using Juego j = new Juego();
        // The update check already ran when the scene was built; raising servidor.version and
        // pressing once re-checks and puts the new version on the button, and a second press
        // prints the update link.
        Assert.Equal("No hay nuevas actualizaciones", texto("estadoTexto"));
        j.servidor.version = "2.0";
        j.escribir("login.pulsarActualizar");
        Assert.Equal("¡Nueva actualización: 2.0!", texto("actualizarButton"));
        Assert.Contains("Abriendo " + j.url + "/actualizar", j.escribir("login.pulsarActualizar"));
    }

    [Fact]
    public void registrarUsuario()
    {
        using Juego j = new Juego();
        j.registrar("ana");
        Assert.Equal("Registro correcto. Ya puedes loginearte", texto("estadoTexto"));
        // Each user row in obtenerUsuarios starts after a '¬' and has '|'-separated fields with
        // the name first.
        Assert.StartsWith("¬ana|", j.publicar("obtenerUsuarios"));
    }

    [Fact]
    public void conectar()
    {
        using Juego j = new Juego();
        j.registrar("ana");
        Assert.Contains("estadoTexto: Conectado", j.conectar("ana"));
        Assert.True(de<Button>("classicButton").interactable);
        Assert.Equal("ana", init.usuarioName);
    }

    [Fact]
    public void desconectar()
    {
        using Juego j = new Juego();
        j.registrar("ana");
        j.conectar("ana");
        // Pressing conectar while connected disconnects, so the user field unlocks and classic
        // mode locks again.
        j.escribir("login.pulsarConectar");
        Assert.Equal("Desconectado", texto("estadoTexto"));
        Assert.True(de<InputField>("usuarioField").interactable);
        Assert.False(de<Button>("classicButton").interactable);
    }

    [Fact]
    public void recuperarContrasena()
    {
        using Juego j = new Juego();
        j.registrar("ana");
        j.escribir("usuarioField.text ana", "login.pulsarRecuperacion");
        j.escribir("passwordField.text " + j.servidor.correos.Last(), "login.pulsarRecuperacion",
            "usuarioField.text nueva123", "passwordField.text nueva123", "login.pulsarRecuperacion");
        Assert.Equal("Cambio de contraseña correcto", texto("estadoTexto"));
        Assert.Contains("estadoTexto: Conectado", j.conectar("ana", "nueva123"));
    }

    [Fact]
    public void offline()
    {
        using Juego j = new Juego();
        j.escribir("login.pulsarOffline");
        Assert.Equal(inicialScript.ModosJuego.Offline, init.modoJuego);
    }

    [Fact]
    public void salir()
    {
        using Juego j = new Juego();
        // Returns false once the game asks to quit.
        Assert.False(j.sigue("login.pulsarSalir"));
    }

    [Fact]
    public void loginRechazado()
    {
        using Juego j = new Juego();
        j.escribir("login.pulsarConectar");
        Assert.Equal("Nombre de usuario está vacío", texto("estadoTexto"));
        foreach (string nombre in new[] { "ana|x", "ana<x", "ana,x" })
        {
            j.escribir("usuarioField.text " + nombre, "login.pulsarConectar");
            Assert.Equal("Nombre de usuario tiene algún caracter inválido", texto("estadoTexto"));
        }
        j.registrar("ana");
        // For an existing name, a wrong password is refused at once, with no second registration
        // step.
        j.conectar("ana", "otra123");
        Assert.Equal("Ya existe ese usuario y la contraseña es incorrecta", texto("estadoTexto"));
        j.registrar("bob", "abc");
        Assert.Equal("Contraseñas introducidas no coinciden o es inferior a 6 caracteres", texto("estadoTexto"));
        j.escribir("usuarioField.text eva", "passwordField.text secreto1", "login.pulsarConectar",
            "usuarioField.text eva@correo.es", "passwordField.text secreto2", "login.pulsarConectar");
        Assert.Equal("Contraseñas introducidas no coinciden o es inferior a 6 caracteres", texto("estadoTexto"));
        // Only ana was stored; splitting on '¬' leaves empty ends, which the filter drops.
        Assert.Single(j.publicar("obtenerUsuarios").Split('¬'), f => f != "");
        j.escribir("usuarioField.text ana", "login.pulsarRecuperacion", "passwordField.text XXXXXX", "login.pulsarRecuperacion");
        Assert.Equal("Código incorrecto", texto("estadoTexto"));
    }

    [Fact]
    public void peticionFallidaSeMuestra()
    {
        using Juego j = new Juego();
        j.servidor.secreto = "otra";
        j.conectar("ana");
        Assert.Equal("Error obteniendo usuarios: HTTP/1.1 400 Bad Request", texto("estadoTexto"));
    }
}
