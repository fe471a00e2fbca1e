/*
 * Holds the puzzle. setPanel spreads the upper-cased text over the cells in order, padding with
 * spaces, and the class keeps the guessed vowels and consonants as strings. revelar and ocultar
 * change cell states and these strings, and each recomputes vocalesOConsonantesAdivinadas, which
 * inicialScript reads to swap quesitos. resuelto is true once no blank cell is left.
 */
using System.Collections.Generic;
using UnityEngine;

//Script del panel: reparte el texto en las celdas y lleva las letras adivinadas
public class panelScript : MonoBehaviour
{
    public static string VOCALES = "AEIOU";

    public celdaScript[] celdas;

    [HideInInspector]
    public string vocalesAdivinadas = "";
    [HideInInspector]
    public string consonantesAdivinadas = "";
    // 0 si quedan ocultas de las dos, 1 si no queda consonante oculta, 2 si no queda vocal oculta
    [HideInInspector]
    public int vocalesOConsonantesAdivinadas;

    public void setPanel(string texto)
    {
        texto = texto.ToUpper();
        for (int i = 0; i < celdas.Length; i++)
        {
            // Text beyond the last cell is dropped, and missing positions become spaces.
            celdas[i].Letra = i < texto.Length ? texto[i].ToString() : " ";
        }
        vocalesAdivinadas = "";
        consonantesAdivinadas = "";
        actualizarAdivinadas();
    }

    // Letras distintas aún ocultas: vocales (true), consonantes (false) o todas (null)
    public List<string> letrasOcultas(bool? vocales)
    {
        List<string> ocultas = new List<string>();
        foreach (celdaScript c in celdas)
        {
            // Each hidden letter is listed once, however many cells hold it.
            if (c.Estado == celdaScript.ESTADO_ENBLANCO && !ocultas.Contains(c.Letra) && (vocales == null || VOCALES.Contains(c.Letra) == vocales))
            {
                ocultas.Add(c.Letra);
            }
        }
        return ocultas;
    }

    // Una pista se revela sin contar como adivinada
    public void revelar(string letra, bool pista)
    {
        foreach (celdaScript c in celdas)
        {
            if (c.Estado == celdaScript.ESTADO_ENBLANCO)
            {
                c.comprobarAcertado(letra, pista);
            }
        }
        // Clue letters change the cells but not the guessed strings.
        if (!pista)
        {
            if (VOCALES.Contains(letra))
            {
                vocalesAdivinadas += letra;
            }
            else
            {
                consonantesAdivinadas += letra;
            }
        }
        actualizarAdivinadas();
    }

    public void ocultar(string letra)
    {
        foreach (celdaScript c in celdas)
        {
            if (c.Estado == celdaScript.ESTADO_ADIVINADO && c.Letra.Equals(letra))
            {
                c.Estado = celdaScript.ESTADO_ENBLANCO;
            }
        }
        // Replace removes every copy of the letter from both strings.
        vocalesAdivinadas = vocalesAdivinadas.Replace(letra, "");
        consonantesAdivinadas = consonantesAdivinadas.Replace(letra, "");
        actualizarAdivinadas();
    }

    public bool resuelto()
    {
        return letrasOcultas(null).Count == 0;
    }

    private void actualizarAdivinadas()
    {
        // Consonants are checked first, so a fully revealed board gives 1.
        if (letrasOcultas(false).Count == 0)
        {
            vocalesOConsonantesAdivinadas = 1;
        }
        else if (letrasOcultas(true).Count == 0)
        {
            vocalesOConsonantesAdivinadas = 2;
        }
        else
        {
            vocalesOConsonantesAdivinadas = 0;
        }
    }
}
