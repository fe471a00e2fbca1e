/*
 * Animates a button sinking along its local z axis and coming back up, driven each frame by flags
 * that callers set. activarCarga toggles a press while the collider is enabled. activarCargaTiempo
 * starts one timed press that rises again by itself. The two-argument overload forces the press
 * state and the collider directly. Update moves z linearly between 0 and animacionBajadaCantidad
 * over animacionBajadaTiempo seconds, in either direction.
 */
using UnityEngine;

public class botonGenericScript : MonoBehaviour
{
    private static float animacionBajadaCantidad = -0.3f;
    private static float animacionBajadaTiempo = 0.2f;

    private float animacionBajadaTiempoActual;

    private Vector3 posOrigBoton;

    bool aBajar;

    bool cargaTiempo;

    public CapsuleCollider col;

    public TMPro.TMP_Text botonTexto;

    // Start is called before the first frame update
    void Start()
    {
        // This pose is captured once. Later frames keep its x and y and write only z, and the rest
        // pose is restored from it.
        posOrigBoton = new Vector3(transform.localPosition.x, transform.localPosition.y, transform.localPosition.z);
    }

    // Update is called once per frame
    void Update()
    {
        if (aBajar)
        {
            if (animacionBajadaTiempoActual < animacionBajadaTiempo)
            {
                animacionBajadaTiempoActual += Time.deltaTime;
                // Z is a linear fraction of the full depth: at 0.1 s of 0.2 s it is -0.3 * 0.1 /
                // 0.2 = -0.15. The last step can pass the full depth by up to one frame before the
                // else branch takes over.
                transform.localPosition = new Vector3(posOrigBoton.x, posOrigBoton.y,
                    animacionBajadaCantidad * animacionBajadaTiempoActual / animacionBajadaTiempo);
            }
            else
            {
                // Once a timed press is fully down, both flags are cleared so the next frames run
                // the rising branch. A toggled press instead stays held at the bottom.
                if (cargaTiempo)
                {
                    aBajar = false;
                    cargaTiempo = false;
                }
                else
                {
                    transform.localPosition = new Vector3(posOrigBoton.x, posOrigBoton.y, animacionBajadaCantidad);
                    animacionBajadaTiempoActual = animacionBajadaTiempo; //Pa que mantengas esto en todo momento
                }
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

    /// <summary>
    /// Each call flips between sinking and rising from wherever the animation is, because the timer
    /// carries over.
    /// </summary>
    public void activarCarga()
    {
        if (col.enabled)
        {
            if (!aBajar)
            {
                aBajar = true; //Se va a animar pa abajo
            }
            else
            {
                aBajar = false;
            }
        }
    }

    public void activarCargaTiempo()
    {
        if (col.enabled)
        {
            aBajar = true;
            cargaTiempo = true;
        }
    }

    /// <summary>
    /// This overload skips the collider check, so it can re-enable input as well as set the press
    /// state.
    /// </summary>
    public void activarCarga(bool bajar, bool activar)
    {
        aBajar = bajar;
        col.enabled = activar;
    }
}
