using UnityEngine;

//Script para cada quesito de la ruleta
public class quesitoScript : MonoBehaviour
{
    // El orden lo fija indicadorScript.generarRandoms: 4 y 5 son los quesos malos
    public enum TiposQueso { Comodin, MasConsonante, MasVocal, Wild, MenosConsonante, MenosVocal, Random }

    private static string[] TEXTOS = { "Comodín", "+Consonante", "+Vocal", "Wild", "-Consonante", "-Vocal", "Random" };

    public TiposQueso tipoQuesoReal;
    public TMPro.TMP_Text textoQueso;

    // Mientras está activo, el nuevo tipo no se muestra hasta activarCambio
    [HideInInspector]
    public bool cambioRetardado;

    private TiposQueso tipoQueso;
    private bool ocultoWildQ;

    public TiposQueso TipoQueso
    {
        get { return tipoQueso; }
        set
        {
            tipoQueso = value;
            if (!cambioRetardado)
            {
                mostrarTipo();
            }
        }
    }

    public string textoAMostrar
    {
        get { return TEXTOS[(int)tipoQueso]; }
    }

    void Awake()
    {
        TipoQueso = tipoQuesoReal;
    }

    public void activarCambio()
    {
        cambioRetardado = false;
        mostrarTipo();
    }

    public void activarWildQ()
    {
        ocultoWildQ = true;
        mostrarTipo();
    }

    public void desactivarWildQ()
    {
        ocultoWildQ = false;
        mostrarTipo();
    }

    private void mostrarTipo()
    {
        textoQueso.text = ocultoWildQ ? "?" : textoAMostrar;
    }
}
