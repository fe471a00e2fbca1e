/*
 * Reads which wedge of a spinning wheel sits at a trigger and acts on it once the wheel's angular
 * speed drops below torqueMinParada. OnTriggerEnter records the wedge and OnTriggerExit clears
 * detectadoFirst. While that flag is clear, Update dispatches on the wedge's TipoQueso to init
 * methods and marks the stop handled. A stop on the last handled wedge runs a timer that then
 * re-enables botonGirar. Other methods reassign wedge types: random wedges from a digit string,
 * negative types swapped to positive ones, and restoration to tipoQuesoReal.
 */
using System.Collections.Generic;
using UnityEngine;

//Script para calcular la puntuación (el peso de cada letra) y detectar el comodín
public class indicadorScript : MonoBehaviour
{
    /// <summary>
    /// This value is compared with the magnitude of the wheel's angular velocity, not with a
    /// torque.
    /// </summary>
    public float torqueMinParada;
    public string defaultTexto;
    public TMPro.TMP_Text textoDeteccion;
    public Rigidbody ruletaBody;

    /// <summary>
    /// Start fills this list with wedges whose real type is Random. Its order decides which digit
    /// of a random string each wedge receives.
    /// </summary>
    private List<quesitoScript> quesosRandom = new List<quesitoScript>();
    quesitoScript quesoDetectado;

    GameObject quesoPrevio;
    /// <summary>
    /// The first wedge entered seeds quesoPrevio, so a stop on that very wedge before any result is
    /// handled takes the same-wedge path.
    /// </summary>
    bool primeraVez = true;
    public quesitoScript[] quesos;

    public bool detectadoFirst = false;
    public botonScript botonGirar;
    public float tiempoNextTurnMax;
    private float tiempoNextTurnActual = -1; //-1 para no iniciar el temporizador
    public inicialScript init;
    public float tiempoMostradoResultadoMax;
    float tiempoMostradoResultado;

    // Start is called before the first frame update
    void Start()
    {
        foreach (quesitoScript q in quesos)
        {
            if(q.tipoQuesoReal == quesitoScript.TiposQueso.Random)
            {
                quesosRandom.Add(q);
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        //Parece redundante pero es fundamental
        if (quesoDetectado != null)
        {
            //Todo el texto debe quedarse colocado en indicador.text (como por ejemplo "vocales intentadas: 1"
            if (ruletaBody.angularVelocity.magnitude < torqueMinParada)
            {
                // When detectadoFirst is true, the current stop was already handled. It is cleared
                // on trigger exit and by botonScript on release.
                if (detectadoFirst)
                {
                    // The timer, started at 0 in the unhandled branch below, counts up to
                    // tiempoNextTurnMax. It then re-enables spinning once and resets to -1 so the
                    // re-enable does not repeat.
                    if (quesoDetectado.gameObject == quesoPrevio) //Rueda again!!
                    {
                        if (tiempoNextTurnActual >= tiempoNextTurnMax)
                        {
                            //El texto no es necesario cambiarlo, porque has pulsado una letra o se la has encasquetado
                            botonGirar.Habilitado = true;

                            init.botonCarga.extraTiroPosible = false;

                            tiempoNextTurnActual = -1;
                        }
                        else if (tiempoNextTurnActual >= 0)
                        {
                            tiempoNextTurnActual += Time.deltaTime;
                        }
                    }
                }
                else
                {
                    // Stopping unhandled on the previous wedge does not apply its effect again. It
                    // shows a retry message and starts the countdown above.
                    if (quesoDetectado.gameObject == quesoPrevio) //COMODIN ACTIVADO || TIRADA FALLIDA
                    {
                        textoDeteccion.text = "Girando... si no gira, repite tirada";
                        tiempoNextTurnActual = 0;
                        detectadoFirst = true;
                    }
                    else //QUESO <= DETECTADO
                    {
                        textoDeteccion.text = defaultTexto + quesoDetectado.textoAMostrar;
                        if (quesoDetectado.TipoQueso == quesitoScript.TiposQueso.MasConsonante ||//Asignar letra
                            quesoDetectado.TipoQueso == quesitoScript.TiposQueso.MasVocal ||
                            quesoDetectado.TipoQueso == quesitoScript.TiposQueso.Comodin)
                        {
                            // Positive results wait tiempoMostradoResultadoMax seconds so the text
                            // is readable before acting. This branch does not re-enable the spin
                            // button.
                            if (tiempoMostradoResultado < tiempoMostradoResultadoMax)
                            {
                                tiempoMostradoResultado += Time.deltaTime;
                            }
                            else if (tiempoMostradoResultado >= tiempoMostradoResultadoMax)
                            {
                                if(quesoDetectado.TipoQueso == quesitoScript.TiposQueso.MasConsonante)
                                {
                                    init.pulsarMasConsonante();
                                }
                                else if(quesoDetectado.TipoQueso == quesitoScript.TiposQueso.MasVocal)
                                {
                                    init.pulsarMasVocal();
                                }
                                else
                                {
                                    init.pulsarComodin();
                                }
                                tiempoMostradoResultado = 0;
                                // Recording this wedge as previous sends a later stop on it down
                                // the same-wedge path.
                                quesoPrevio = quesoDetectado.gameObject;
                                detectadoFirst = true;
                                tiempoNextTurnActual = -1;
                                init.gastarTurnoWild();
                            }
                        }
                        else if (quesoDetectado.TipoQueso == quesitoScript.TiposQueso.MenosConsonante ||
                            quesoDetectado.TipoQueso == quesitoScript.TiposQueso.MenosVocal ||
                            quesoDetectado.TipoQueso == quesitoScript.TiposQueso.Wild) //Dar turno x2
                        {
                            // Negative results and Wild act at once, without the display delay,
                            // and hand the spin back immediately.
                            if(quesoDetectado.TipoQueso == quesitoScript.TiposQueso.MenosConsonante)
                            {
                                init.pulsarMenosConsonante();
                            }
                            else if(quesoDetectado.TipoQueso == quesitoScript.TiposQueso.Wild)
                            {
                                //La wild
                                init.pulsarWildServerRpc(-1,-1);
                            }
                            else
                            {
                                init.pulsarMenosVocal();
                            }

                            botonGirar.Habilitado = true;

                            quesoPrevio = quesoDetectado.gameObject;
                            detectadoFirst = true;
                            tiempoNextTurnActual = -1;
                            init.gastarTurnoWild();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds one digit per random wedge, drawn from 0 to 5, or from 0 to 3 when init.wildB.Value
    /// is positive. A positive init.panel.vocalesOConsonantesAdivinadas is redrawn if rolled, so
    /// with it at 2 each digit comes from {0,1,3,4,5}. Every digit stays below 10, so each takes
    /// one character.
    /// </summary>
    public string generarRandoms(){
        string r = "";
        for(int i = 0; i < quesosRandom.Count; i++)
        {
            int tiposPosibles = 6;
            if(init.wildB.Value > 0)
            {
                tiposPosibles = 4;
            }

            int numeRando;

            if(init.panel.vocalesOConsonantesAdivinadas > 0)
            {
                do
                {
                    numeRando = Random.Range(0, tiposPosibles);        
                }
                while(numeRando == init.panel.vocalesOConsonantesAdivinadas);
            }
            else
            {
                numeRando = Random.Range(0, tiposPosibles);
            }

            r += numeRando;
        }

        return r;
    }

    /// <summary>
    /// This reverses generarRandoms: each character is parsed as a digit and cast to TiposQueso in
    /// list order. The string needs at least quesosRandom.Count characters, or indexing throws.
    /// </summary>
    public void asignarQuesosRandom(string nuevosValores)
    {
        for(int i = 0; i < quesosRandom.Count; i++)
        {
            //Casteo
            quesosRandom[i].TipoQueso = (quesitoScript.TiposQueso)int.Parse(nuevosValores[i].ToString());
        }
    }

    public void activarCambioQuesos()
    {
        foreach(quesitoScript q in quesos)
        {
            q.activarCambio();
        }
    }

    public void ocultarIDQuesos(){
        textoDeteccion.text = "¡Quesos ocultos! ¿Te acuerdas de ellos?";
        foreach(quesitoScript q in quesos)
        {
            q.activarWildQ();
        }
    }

    public void restaurarIDQuesos()
    {
        foreach(quesitoScript q in quesos)
        {
            q.desactivarWildQ();
        }
    }

    /// <summary>
    /// Turns every MenosConsonante and MenosVocal wedge into a positive type.
    /// init.panel.vocalesOConsonantesAdivinadas equal to 1 or 2 steers which positive type is
    /// chosen. cambioRetardado is set before each swap, and activarCambio runs on every wedge.
    /// </summary>
    public void ponerBuenosQuesos()
    {
        foreach(quesitoScript q in quesos)
        {
            
            if(q.TipoQueso == quesitoScript.TiposQueso.MenosConsonante)
            {
                q.cambioRetardado = true;

                if(init.panel.vocalesOConsonantesAdivinadas == 1)
                {
                    q.TipoQueso = quesitoScript.TiposQueso.MasVocal;
                }
                else
                {
                    q.TipoQueso = quesitoScript.TiposQueso.MasConsonante;
                }
            }
            else if (q.TipoQueso == quesitoScript.TiposQueso.MenosVocal)
            {
                q.cambioRetardado = true;

                if(init.panel.vocalesOConsonantesAdivinadas == 2)
                {
                    q.TipoQueso = quesitoScript.TiposQueso.MasConsonante;
                }
                else
                {
                    q.TipoQueso = quesitoScript.TiposQueso.MasVocal;
                }
            }

            q.activarCambio();
        }

        textoDeteccion.text = "¡Los quesos malos se vuelven buenos!";
    }

    /// <summary>
    /// Reverts only positive wedges whose real type differs and is not Random, so random wedges
    /// keep their rolled type.
    /// </summary>
    public void desponerBuenosQuesos()
    {
        foreach(quesitoScript q in quesos)
        {
            if(q.TipoQueso == quesitoScript.TiposQueso.MasConsonante || q.TipoQueso == quesitoScript.TiposQueso.MasVocal)
            {
                if(q.TipoQueso != q.tipoQuesoReal && q.tipoQuesoReal != quesitoScript.TiposQueso.Random)
                {
                    q.cambioRetardado = true;
                    q.TipoQueso = q.tipoQuesoReal;
                }
            }

            q.activarCambio();
        }

        textoDeteccion.text = "¡Los quesos malos se restauran!";
    }

    /// <summary>
    /// Unlike the two methods above, this method and restaurarQuesos only set cambioRetardado and
    /// the type. activarCambioQuesos calls activarCambio on every wedge.
    /// </summary>
    public void cambiarQuesos(quesitoScript.TiposQueso tipoACambiar, quesitoScript.TiposQueso tipoFinal)
    {
        foreach(quesitoScript q in quesos)
        {
            if(q.TipoQueso == tipoACambiar)
            {
                q.cambioRetardado = true;
                q.TipoQueso = tipoFinal;
            }
        }
    }

    public void restaurarQuesos(quesitoScript.TiposQueso tipoReal)
    {
        foreach(quesitoScript q in quesos)
        {

            // Only wedges whose real type is tipoReal and whose current type differs are reverted.
            if(q.TipoQueso != q.tipoQuesoReal && q.tipoQuesoReal == tipoReal)
            {
                q.cambioRetardado = true;
                q.TipoQueso = q.tipoQuesoReal;
            }
        }
    }

    /// <summary>
    /// Only colliders tagged Quesito count, and the most recent wedge to enter replaces the last
    /// one.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        if(other.tag.Equals("Quesito"))
        {
            quesoDetectado = other.GetComponent<quesitoScript>();
            if (primeraVez)
            {
                quesoPrevio = quesoDetectado.gameObject;
                primeraVez = false;
            }
        }
    }

    //Para que el evento Enter se ejecute siempre que se entre al trigger
    void OnTriggerExit(Collider other)
    {
        // Any exit clears the handled flag, so the next wedge the wheel stops on is processed as a
        // new result.
        detectadoFirst = false;
    }
}
