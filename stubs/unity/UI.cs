// Stand-in for Unity UI (UnityEngine.UI), TextMeshPro (TMPro) and UnityEvent (UnityEngine.Events):
// the widgets hold their values and fire their change listeners; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public class UnityEvent<T>
    {
        List<System.Action<T>> oyentes = new List<System.Action<T>>();
        public void AddListener(System.Action<T> oyente) { oyentes.Add(oyente); }
        public void Invoke(T valor) { foreach (System.Action<T> o in oyentes.ToArray()) { o(valor); } }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Component
    {
        public Color color = Color.black;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Selectable : Component
    {
        public bool interactable = true;
        public Image image => GetComponent<Image>();
    }

    public class Button : Selectable { }

    public class InputField : Selectable
    {
        public enum ContentType { Standard, Password }
        public int characterLimit;
        public Graphic placeholder;
        public ContentType contentType;
        string texto = "";

        public string text
        {
            get { return texto; }
            set { texto = characterLimit > 0 && value.Length > characterLimit ? value.Substring(0, characterLimit) : value; }
        }

        public void ActivateInputField() { }
    }

    public class Toggle : Selectable
    {
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();
        bool valor;

        public bool isOn
        {
            get { return valor; }
            set { if (valor != value) { valor = value; onValueChanged.Invoke(value); } }
        }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;
            public Sprite image;
            public OptionData(string text, Sprite image = null) { this.text = text; this.image = image; }
        }

        public List<OptionData> options = new List<OptionData>();
        public UnityEvent<int> onValueChanged = new UnityEvent<int>();
        int valor;

        public int value
        {
            get { return valor; }
            set
            {
                int nuevo = System.Math.Clamp(value, 0, System.Math.Max(0, options.Count - 1));
                if (valor != nuevo) { valor = nuevo; onValueChanged.Invoke(nuevo); }
            }
        }

        public void ClearOptions() { options.Clear(); valor = 0; }
        public void AddOptions(List<OptionData> nuevas) { options.AddRange(nuevas); }
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text = "";
    }

    public class TMP_InputField : UnityEngine.UI.Selectable
    {
        public string text = "";
    }
}
