using UnityEngine;
using System.Text.RegularExpressions;

//Script para cada una de las letras del panel
public class celdaScript : MonoBehaviour
{
    //Esto hay que desactivarlo en el prefab en el que esté asignado, preferiblemente en la celda original o solo en animación
    public TMPro.TMP_Text letraText;

    public static string ALFABETO_REGEX = "[A-Zñ]";

    public static string NO_ALFABETO_REGEX = "[^A-Zñ]";

    /// <summary>
    /// Cell states: DESACTIVADO is an empty cell, ENBLANCO a hidden letter, ADIVINADO guessed,
    /// DESPLEGADO shown, and INTENTADO revealed without spending a turn.
    /// </summary>
    public static byte ESTADO_DESACTIVADO = 0, ESTADO_ENBLANCO = 1, ESTADO_ADIVINADO = 2, ESTADO_DESPLEGADO = 3, ESTADO_INTENTADO = 4;

    private string letra = " ";
    //El estado se activa y se desactiva en el codigo
    private byte estado;

    public bool dadoLaVuelta;
    public bool animacionActiva;
    public Animator anim;

    public MeshRenderer celdaDelanteMesh;
    public MeshRenderer celdaDetrasMesh;

    public Material celdaInhabilidad;
    public Material celdaEnBlanco;
    public Material celdaAdivinada;

    public string Letra
    { 
        get { return letra; }
        set
        {
            // Exactly one character. An empty or longer string throws.
            if(value.Length != 1) { throw new System.Exception("No se puede asignar más de un carácter"); } //No se puede decir hola, solo letras sueltas y signos extraños

            // A space is a gap in the panel: the cell is inactive and its text object is hidden.
            if (value.Equals(" "))
            {
                Estado = ESTADO_DESACTIVADO;
                letra = value;
                letraText.gameObject.SetActive(false);
                letraText.text = letra;
                return;
            }

            letra = value;
            Match alfabeto = Regex.Match(letra, ALFABETO_REGEX, RegexOptions.IgnoreCase); 
            Match noAlfabeto = Regex.Match(letra, NO_ALFABETO_REGEX, RegexOptions.IgnoreCase);

            // Letters start hidden as blank cells. Any other single character is shown from the
            // start.
            if(alfabeto.Success)
            {
                Estado = ESTADO_ENBLANCO;
                letraText.gameObject.SetActive(true);
            }
            else if (noAlfabeto.Success)
            {
                Estado = ESTADO_DESPLEGADO;
                letraText.gameObject.SetActive(true);
            }
            else
            {
                Estado = ESTADO_DESACTIVADO;
                letraText.gameObject.SetActive(false);
            }
            letraText.text = letra;
        }
    }

    public byte Estado
    {
        get { return estado; }
        set
        {
            // DESPLEGADO and INTENTADO leave the back material as it is.
            if(value == ESTADO_DESACTIVADO) { celdaDetrasMesh.material = celdaInhabilidad; }
            else if (value == ESTADO_ENBLANCO) { celdaDetrasMesh.material = celdaEnBlanco; }
            else if (value == ESTADO_ADIVINADO) { celdaDetrasMesh.material = celdaAdivinada; }

            estado = value;
        }
    }

    //El bool revelandoPanel es por si la varible está oculta y queremos hacerla visible sin necesidad de gastar un turno
    public bool comprobarAcertado(string let, bool revelandoPanel)
    {
        // The guess is upper-cased before comparing, so a letter stored in lower case never
        // matches.
        let = let.ToUpper();
        if (let.Equals(letra))
        {
            // Revealing the panel marks the cell INTENTADO rather than ADIVINADO, so it is not
            // counted as a guess.
            if (revelandoPanel)
            {
                this.Estado = ESTADO_INTENTADO;
            }
            else
            {
                this.Estado = ESTADO_ADIVINADO;
            }
            return true;
        }

        return false;
    }
    
    // Update is called once per frame
    void Update()
    {
        if (animacionActiva)
        {
            // dadoLaVuelta makes SetBool fire once per change. Hidden states flip the cell and
            // shown states flip it back.
            if (estado == ESTADO_DESACTIVADO || estado == ESTADO_ENBLANCO || estado == ESTADO_ADIVINADO)
            {
                if (!dadoLaVuelta)
                {
                    anim.SetBool("darLaVuelta", true);
                    dadoLaVuelta = true;
                }
            }
            if (estado == ESTADO_DESPLEGADO || estado == ESTADO_INTENTADO)
            {
                if (dadoLaVuelta)
                {
                    anim.SetBool("darLaVuelta", false);
                    dadoLaVuelta = false;
                }
            }
        }
    }
}
