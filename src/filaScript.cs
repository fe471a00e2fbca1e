/*
 * Holds one row of the hall-of-fame list. setFila parses a record into the displayed texts and
 * cached values: owner flag, companion count, dates and per-row counters. The displayed properties
 * also write to their Text when one is assigned, so a row works without every label. Static
 * helpers compute the elapsed time between two date strings and a score from position, time and
 * user count; the hall uses them when ranking and registering games.
 */
using UnityEngine;
using UnityEngine.UI;

public class filaScript : MonoBehaviour
{
    public static char[] separadorCompaneros = new char[] { ',' };
    /// <summary>
    /// Splitting a date on these gives six numbers in the order year, month, day, hour, minute,
    /// second, which calcularTiempoTrascurrido passes to DateTime.
    /// </summary>
    private static string[] separadoresDiasYHoras = new string[] { "-", ":", " " };

    public Text salaTexto;
    public Text usuarioTexto;
    public Text tiempoEmpleadoTexto;
    public Text posicionTexto;
    public Text puntosTexto;
    public Text numUsuariosTexto;

    private string sala;
    private string usuario;
    private string fechaInicio;
    private string fechaFin;
    private string puntos;
    private string numUsuarios;
    private int companeros;
    private bool salaPropietario;

    [HideInInspector]
    public string VocalesAdivinadas = "";
    [HideInInspector]
    public string ConsonantesAdivinadas = "";
    [HideInInspector]
    public string Wilds = "";
    [HideInInspector]
    public string WildsPistas = "";
    [HideInInspector]
    public int wildP;
    [HideInInspector]
    public int wildQ;
    [HideInInspector]
    public int wildR;
    [HideInInspector]
    public int wildB;
    [HideInInspector]
    public int wildN;

    public int Companeros
    {
        get
        {
            return companeros;
        }
    }

    public bool SalaPropietario
    {
        get
        {
            return salaPropietario;
        }
    }

    public string Sala
    {
        get
        {
            return sala;
        }
        set
        {
            sala = value;
            if (salaTexto != null)
            {
                salaTexto.text = value;
            }
        }
    }

    public string Usuario
    {
        get
        {
            return usuario;
        }
        set
        {
            usuario = value;
            if (usuarioTexto != null)
            {
                usuarioTexto.text = value;
            }
        }
    }

    public string FechaInicio
    {
        get
        {
            return fechaInicio;
        }
        set
        {
            fechaInicio = value;
        }
    }

    public string FechaFin
    {
        get
        {
            return fechaFin;
        }
        set
        {
            fechaFin = value;
        }
    }

    public string Puntos
    {
        get
        {
            return puntos;
        }
        set
        {
            puntos = value;
            if (puntosTexto != null)
            {
                puntosTexto.text = value;
            }
        }
    }

    public string NumUsuarios
    {
        get
        {
            return numUsuarios;
        }
        set
        {
            numUsuarios = value;
            if (numUsuariosTexto != null)
            {
                numUsuariosTexto.text = value;
            }
        }
    }

    public int setFila(string[] infoCadaPartida)
    {
        // Record fields are not in parameter order: index 8 holds the points, 9 the wilds list and
        // 10 the wild hints. The array therefore needs at least eleven entries.
        return setFila(infoCadaPartida[0], infoCadaPartida[1], infoCadaPartida[2], infoCadaPartida[3], infoCadaPartida[4], infoCadaPartida[5], infoCadaPartida[6], infoCadaPartida[7], infoCadaPartida[9], infoCadaPartida[10], infoCadaPartida[8]);
    }

    public int setFila(string usuarioMain, string companeros, string sala, string salaP, string tiempoInicio, string tiempoFin, string vocalesAdiv, string consonantesAdiv, string wilds, string wildsPistas, string puntos)
    {
        Sala = sala;
        if (salaP.Equals("0"))
        {
            salaPropietario = false;
        }
        else
        {
            salaPropietario = true;
        }
        Usuario = usuarioMain;
        setNumUsuarios(companeros);
        FechaInicio = tiempoInicio;
        FechaFin = tiempoFin;
        // An empty end time marks an unfinished game, and the elapsed-time text is then left
        // untouched; the hall later hides rows whose text is empty.
        if (!tiempoFin.Equals("") && tiempoEmpleadoTexto != null)
        {
            tiempoEmpleadoTexto.text = calcularTiempoTrascurrido(tiempoInicio, tiempoFin).ToString(inicialScript.TIEMPO_FORMATO);
        }
        VocalesAdivinadas = vocalesAdiv;
        ConsonantesAdivinadas = consonantesAdiv;
        Wilds = wilds;
        // The wilds field must hold at least five comma-separated integers, in the form built by
        // the hall's registrarPartida, or int.Parse throws.
        string[] wildsCounts = wilds.Split(',');
        wildP = int.Parse(wildsCounts[0]);
        wildQ = int.Parse(wildsCounts[1]);
        wildR = int.Parse(wildsCounts[2]);
        wildB = int.Parse(wildsCounts[3]);
        wildN = int.Parse(wildsCounts[4]);
        WildsPistas = wildsPistas;
        Puntos = puntos;
        // Returns 0 when the points are "0" and 1 otherwise; the hall adds up these results to
        // rank finished games.
        if (puntos.Equals("0"))
        {
            return 0;
        }
        return 1;
    }

    private void setNumUsuarios(string companeros)
    {
        // An empty companion list counts as zero companions but displays one user. Otherwise empty
        // entries are dropped, so "a,b," with its trailing comma counts 2.
        if (companeros.Equals(""))
        {
            this.companeros = 0;
            NumUsuarios = "1";
        }
        else
        {
            this.companeros = companeros.Split(separadorCompaneros, System.StringSplitOptions.RemoveEmptyEntries).Length;
            NumUsuarios = (this.companeros).ToString();
        }
    }

    public static System.TimeSpan calcularTiempoTrascurrido(string tiempoIni)
    {
        // The current time is formatted with the same pattern that the split expects, so the
        // result is the time elapsed up to now.
        return calcularTiempoTrascurrido(tiempoIni, System.DateTime.Now.ToString(hallScript.FORMATO_FECHA, System.Globalization.CultureInfo.InvariantCulture));
    }

    public static System.TimeSpan calcularTiempoTrascurrido(string tiempoIni, string tiempoFin)
    {
        string[] fini = tiempoIni.Split(separadoresDiasYHoras, System.StringSplitOptions.RemoveEmptyEntries);
        string[] ffin = tiempoFin.Split(separadoresDiasYHoras, System.StringSplitOptions.RemoveEmptyEntries);
        System.DateTime di = new System.DateTime(int.Parse(fini[0]), int.Parse(fini[1]), int.Parse(fini[2]), int.Parse(fini[3]), int.Parse(fini[4]), int.Parse(fini[5]));
        System.DateTime df = new System.DateTime(int.Parse(ffin[0]), int.Parse(ffin[1]), int.Parse(ffin[2]), int.Parse(ffin[3]), int.Parse(ffin[4]), int.Parse(ffin[5]));
        // The span is negative if the end comes before the start.
        return (df - di);
    }

    public static string calcularPuntos(int posicion, double tiempoTrans, int numUsuarios)
    {
        // Each term shrinks as its input grows. For example, position 1, 240 seconds and 4 users
        // give (1 + 1/2 + 1/2) * 100, formatted as "200.00".
        return ((1.0 / posicion + 1.0 / System.Math.Sqrt(tiempoTrans / 60.0) + 1.0 / Mathf.Sqrt(numUsuarios)) * 100).ToString("0.00");
    }
}
