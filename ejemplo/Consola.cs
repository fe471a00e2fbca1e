// The host's loop: runs the frames, reads typed commands as the player's clicks and typing, and
// prints what changed on screen.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs the game headless: Main builds the scene, then hands each typed line to ejecutar. ejecutar
/// first runs the frames that the real clock owes. It then either runs frames for a number of
/// seconds or applies the line to a component member by reflection. After that it keeps stepping
/// until Motor reports nothing pending for five frames in a row, and finally prints what changed.
/// reloj and jugado are shared by paso and ejecutar, so frames never run ahead of wall time while
/// relojReal is on. mostrado and tablero remember the last output, so only differences are written.
/// </summary>
public class Consola
{
    /// <summary>
    /// Fixed frame length in seconds; each paso advances Motor and jugado by exactly this much.
    /// </summary>
    public const float PASO = 0.02f;
    // Frames follow the real clock, as in the engine; the tests turn it off to run them without waiting
    public static bool relojReal = true;
    /// <summary>
    /// Wall-clock time since construction; its gap to jugado (game seconds already run) is the
    /// number of frames owed.
    /// </summary>
    Stopwatch reloj = Stopwatch.StartNew();
    double jugado;
    TextWriter salida;
    /// <summary>
    /// The last text printed for each component; entries are dropped when a component stops
    /// showing, so its text is printed again when it reappears.
    /// </summary>
    Dictionary<Component, string> mostrado = new Dictionary<Component, string>();
    /// <summary>
    /// The last board printed, or "" while there is no panel.
    /// </summary>
    string tablero = "";

    public Consola(TextWriter salida)
    {
        this.salida = salida;
    }

    static void Main()
    {
        // The service base URL can be overridden through the environment; every endpoint URL is
        // built from it in Escena.construir.
        Escena.construir(Environment.GetEnvironmentVariable("JUEGO_SERVIDOR") ?? "http://127.0.0.1:8090");
        Consola consola = new Consola(Console.Out);
        // Starting with an empty line makes the first ejecutar call settle the scene and print the
        // first screen before any input is read.
        string linea = "";
        // The loop ends on end of input (ReadLine gives null) or once ejecutar reports that the
        // game has quit.
        while (linea != null && consola.ejecutar(linea))
        {
            linea = Console.ReadLine();
        }
    }

    // `objeto.miembro valor`, `objeto.metodo` or `esperar S`; false once the game has quit.
    public bool ejecutar(string linea)
    {
        // Any exception from parsing or from the invoked member is reported as an Error line, and
        // the screen is still printed afterwards.
        try
        {
            // A trailing space after the member gives an empty value
            linea = linea.TrimStart().TrimEnd('\r', '\n');
            // The frames the engine ran while the player typed
            while (relojReal && jugado + PASO <= reloj.Elapsed.TotalSeconds)
            {
                paso();
            }
            if (linea.StartsWith("esperar "))
            {
                // The number is parsed with the invariant culture, so "esperar 1.5" works, while
                // "esperar 1,5" or a non-number throws and is reported as an error.
                correr(float.Parse(linea.Substring(8), CultureInfo.InvariantCulture));
            }
            else if (linea.Trim() != "")
            {
                // An empty or all-space line runs no command, but the settle loop below still
                // runs.
                orden(linea);
            }
            // Frames until no request or coroutine is pending
            for (int quietos = 0, n = 0; quietos < 5 && n < 3000; n++)
            {
                // A frame always runs before the check, so even an idle command advances the game
                // by at least five frames.
                paso();
                // quietos counts consecutive frames with nothing pending and resets on any pending
                // work; the loop stops after five quiet frames or 3000 frames (60 game seconds),
                // whichever comes first.
                quietos = Motor.pendiente ? 0 : quietos + 1;
            }
        }
        catch (Exception e)
        {
            // Members invoked by reflection wrap their exceptions in TargetInvocationException, so
            // the inner message is the one that explains the failure.
            salida.WriteLine("Error: " + (e is TargetInvocationException ? e.InnerException : e).Message);
        }
        mostrar();
        // Main stops reading input once the game has set Application.salir.
        return !Application.salir;
    }

    void correr(float segundos)
    {
        // Runs frames 0.02 s apart until segundos is reached; zero or a negative value runs none.
        for (float t = 0; t < segundos; t += PASO)
        {
            paso();
        }
    }

    // One frame, not before its time has come
    void paso()
    {
        // falta is how far the end of the next frame lies ahead of the wall clock; sleeping until
        // then keeps frames at real speed, and with relojReal off frames run back to back.
        double falta = jugado + PASO - reloj.Elapsed.TotalSeconds;
        if (relojReal && falta > 0)
        {
            Thread.Sleep(TimeSpan.FromSeconds(falta));
        }
        Motor.paso(PASO);
        jugado += PASO;
    }

    public static IEnumerable<Component> componentes(GameObject g)
    {
        // Depth first: the object's own components come first, then each child's subtree in
        // Transform order, so a parent's components are matched before those of a child with the
        // same name.
        return g.GetComponents<Component>().Concat(g.transform.Cast<Transform>().SelectMany(h => componentes(h.gameObject)));
    }

    void orden(string linea)
    {
        int espacio = linea.IndexOf(' ');
        // Only the first space splits the line, so "x.text hola mundo" sets the value "hola
        // mundo".
        string destino = espacio < 0 ? linea : linea.Substring(0, espacio);
        string valor = espacio < 0 ? null : linea.Substring(espacio + 1);
        int punto = destino.IndexOf('.');
        // Only the first dot splits the target: "a.b.c" looks for member "b.c" on objects named
        // "a"; with no dot, punto is -1, so the object name is "" and the whole target is the
        // member name.
        string nombre = destino.Substring(0, Math.Max(punto, 0)), miembro = destino.Substring(punto + 1);
        // Every component of every object with that name is tried in depth-first order, and the
        // first component that has a fitting member takes the command.
        foreach (Component c in Motor.Raices.SelectMany(componentes).Where(c => c.gameObject.name == nombre))
        {
            Type t = c.GetType();
            PropertyInfo p = t.GetProperty(miembro);
            FieldInfo f = t.GetField(miembro);
            // A method is chosen by name and by arity: no parameters when no value is given, one
            // parameter otherwise.
            MethodInfo m = t.GetMethods().FirstOrDefault(x => x.Name == miembro && x.GetParameters().Length == (valor == null ? 0 : 1));
            // With a value, a writable property wins over a field, and a field over a one-argument
            // method; without a value, only a parameterless method can match.
            if (p != null && p.CanWrite && valor != null)
            {
                p.SetValue(c, convertir(valor, p.PropertyType));
                return;
            }
            if (f != null && valor != null)
            {
                f.SetValue(c, convertir(valor, f.FieldType));
                return;
            }
            if (m != null)
            {
                m.Invoke(c, valor == null ? null : new[] { convertir(valor, m.GetParameters()[0].ParameterType) });
                return;
            }
        }
        // Reached only when no component of any matching object had a fitting member.
        salida.WriteLine("No existe " + destino);
    }

    static object convertir(string valor, Type t)
    {
        // Enums are parsed by member name; everything else goes through Convert.ChangeType with
        // the invariant culture, so "true" becomes a bool and "0.5" a float.
        return t.IsEnum ? Enum.Parse(t, valor) : Convert.ChangeType(valor, t, CultureInfo.InvariantCulture);
    }

    static string texto(Component c)
    {
        switch (c)
        {
            case Text t: return t.text;
            case TMP_Text t: return t.text;
            case TMP_InputField i: return i.text;
            // Password fields print one asterisk per character, so their length shows but not
            // their content.
            case InputField i: return i.contentType == InputField.ContentType.Password ? new string('*', i.text.Length) : i.text;
            case Toggle t: return t.isOn ? "[x]" : "[ ]";
            // Options are joined with "; " and the selected one gets a ">" prefix: with options A
            // and B and value 1 this prints "A; >B"; an option image adds its name in parentheses.
            case Dropdown d: return string.Join("; ", d.options.Select((o, n) => (n == d.value ? ">" : "") + o.text + (o.image != null ? " (" + o.image.name + ")" : "")));
        }
        // Components without text are neither printed nor kept in mostrado.
        return null;
    }

    // Each shown text that changed as `objeto: texto`; the board, `_` for a hidden letter.
    void mostrar()
    {
        // The panel root is skipped here because its cells are printed as the board below.
        foreach (GameObject raiz in Motor.Raices.Where(r => r.name != "panel"))
        {
            foreach (Component c in componentes(raiz))
            {
                string t = texto(c);
                // A hidden or textless component loses its entry, so the same text is printed
                // again when it shows once more.
                if (t == null || !c.gameObject.activeInHierarchy)
                {
                    mostrado.Remove(c);
                }
                else if (t != (mostrado.TryGetValue(c, out string antes) ? antes : ""))
                {
                    // A text equal to the remembered one, or an empty text on a first showing,
                    // compares equal and is not printed.
                    salida.WriteLine(c.gameObject.name + ": " + t);
                    mostrado[c] = t;
                }
            }
        }
        GameObject panel = GameObject.Find("/panel");
        // With no panel found the board is "", which is never printed but resets tablero, so the
        // board prints in full when the panel comes back.
        string nuevo = panel == null ? "" : Tablero(panel.GetComponent<panelScript>());
        // The board is printed only when it differs from the last one.
        if (nuevo != tablero && nuevo != "")
        {
            salida.Write(nuevo);
        }
        tablero = nuevo;
    }

    public static string Tablero(panelScript panel)
    {
        StringBuilder filas = new StringBuilder();
        for (int i = 0; i < panel.celdas.Length; i++)
        {
            celdaScript c = panel.celdas[i];
            // A blank cell shows "_", a disabled cell shows a space, and any other cell shows its
            // letter.
            filas.Append(c.Estado == celdaScript.ESTADO_ENBLANCO ? "_" : c.Estado == celdaScript.ESTADO_DESACTIVADO ? " " : c.Letra);
            // After every COLUMNAS cells a row closes with "|": with 14 columns the breaks come
            // after cells 13, 27, 41 and 55, giving 4 lines of 14 characters.
            if ((i + 1) % Escena.COLUMNAS == 0)
            {
                filas.Append("|\n");
            }
        }
        return filas.ToString();
    }
}
