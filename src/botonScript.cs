/*
 * Runs a charge-and-release control that spins a wheel rigidbody. The first activarCarga call
 * while Habilitado starts a charge that swings between 0 and cargaMax, shown by scaling liquido
 * along z, and sinks the button. The second call applies torque proportional to the charge. It
 * then either keeps a bonus shot available or disables the button, depending on init.wildN.
 * Release also plays a random clip and halves the loop volume for that clip's length.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MLAPI;

public class botonScript : MonoBehaviour
{
    public float cargaMax;
    public float tiempoPorCarga;
    public float fuerzaPorCarga;

    bool aCargar;
    float cargaActual;
    float signo = 1;
    Vector3 escalaOrig;

    public Vector3 direccionImpulso;

    public float animacionBajadaCantidad;
    public float animacionBajadaTiempo;

    public indicadorScript indicador;

    public Rigidbody ruleta;

    public GameObject liquido;

    private float animacionBajadaTiempoActual;

    private Vector3 posOrigBoton;

    bool aBajar;

    public inicialScript init;

    private bool habilitado;

    public bool Habilitado
    {
        get { return habilitado; }
        set { habilitado = value; }
    }


    [HideInInspector] public bool extraTiroPosible = false;
    void Start()
    {
        extraTiroPosible = false;
        escalaOrig = new Vector3(liquido.transform.localScale.x, liquido.transform.localScale.y, liquido.transform.localScale.z);
        posOrigBoton = new Vector3(transform.localPosition.x, transform.localPosition.y, transform.localPosition.z);
    }

    // Update is called once per frame
    void Update()
    {
        if (aCargar)
        {
            // The charge swings back and forth: with tiempoPorCarga 2 and cargaMax 1, it climbs
            // from 0 to 1 in half a second, then the sign flips and it falls. At or below 0 it is
            // clamped to 0 and climbs again. It can pass cargaMax by up to one frame's step.
            cargaActual += Time.deltaTime * tiempoPorCarga * signo;
            if (cargaActual >= cargaMax) { signo = -1; }
            else if (cargaActual <= 0) { signo = 1; cargaActual = 0; }
            liquido.transform.localScale = new Vector3(escalaOrig.x, escalaOrig.y, cargaActual);
        }

        if (aBajar)
        {
            // Unlike the generic button there is no hold branch. Once the timer reaches
            // animacionBajadaTiempo, position is no longer written and the last interpolated z
            // stays.
            if (animacionBajadaTiempoActual < animacionBajadaTiempo)
            {
                animacionBajadaTiempoActual += Time.deltaTime;
                transform.localPosition = new Vector3(posOrigBoton.x, posOrigBoton.y,
                    animacionBajadaCantidad * animacionBajadaTiempoActual / animacionBajadaTiempo);
            }
        }
        else
        {
            if (animacionBajadaTiempoActual > 0)
            {
                animacionBajadaTiempoActual -= Time.deltaTime;
                transform.localPosition = new Vector3(posOrigBoton.x, posOrigBoton.y,
                    animacionBajadaCantidad * animacionBajadaTiempoActual / animacionBajadaTiempo);
            }
            else
            {
                animacionBajadaTiempoActual = 0;
                transform.localPosition = posOrigBoton;
            }
        }
    }

    public bool isCargando()
    {
        return aCargar;
    }

    public void activarCarga()
    {
        if (Habilitado)
        {
            if (!aCargar)
            {
                aCargar = true;

                // A bonus shot starts from zero charge instead of a random one and uses up one of
                // init.wildN.
                if(extraTiroPosible)
                {
                    cargaActual = 0;
                    init.wildN.Value--;
                    extraTiroPosible = false;
                }
                else
                    cargaActual = Random.Range(0, cargaMax);

                aBajar = true; //Se va a animar pa abajo
            }
            else
            {
                if (aCargar)
                {
                    // Torque scales with the charge at release: direccionImpulso * cargaActual *
                    // fuerzaPorCarga.
                    ruleta.AddTorque(direccionImpulso * cargaActual * fuerzaPorCarga);
                    aCargar = false;
                    aBajar = false;
                    // The button stays enabled only while init.wildN is positive; otherwise it is
                    // disabled until something sets Habilitado again.
                    if(init.wildN.Value > 0)
                    {
                        extraTiroPosible = true;
                    }
                    else
                    {
                        Habilitado = false;
                    }
                    // Clears the indicator's handled flag so it treats the next stop as a fresh
                    // result.
                    indicador.detectadoFirst = false;
                    cargaActual = 0;

                    //Sonido giro
                    int soundId = Random.Range(0, init.randomSonidoPublico.Length);
                    init.randomSonidoPublico[soundId].Play();
                    // The volume is halved here and doubled back in esperarSonidoTerminado after
                    // the clip's length. The two steps must stay paired, or the loop volume
                    // drifts.
                    init.sonidoLoopJugando.volume /= 2;
                    StartCoroutine(esperarSonidoTerminado(init.randomSonidoPublico[soundId].clip.length));
                }
            }
        }
    }

    IEnumerator esperarSonidoTerminado(float duracion)
    {
        yield return new WaitForSeconds(duracion);
        init.sonidoLoopJugando.volume *= 2;
    }
}
