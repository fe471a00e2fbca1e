// Stand-in for Unity's value types and static services (UnityEngine): Vector3, Color, Mathf,
// Random, Time, Application, PlayerPrefs and Input. Settings come from the host.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public static Vector3 operator *(Vector3 v, float f) => new Vector3(v.x * f, v.y * f, v.z * f);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color black => new Color(0, 0, 0);
        public static Color white => new Color(1, 1, 1);
        public static Color yellow => new Color(1, 0.92f, 0.016f);
    }

    public static class Mathf
    {
        public const float Rad2Deg = 57.29578f;
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
    }

    public static class Random
    {
        static System.Random generador = new System.Random();
        public static void InitState(int semilla) { generador = new System.Random(semilla); }
        // int: max excluded; float: max included.
        public static int Range(int min, int max) => max <= min ? min : generador.Next(min, max);
        public static float Range(float min, float max) => min + (float)generador.NextDouble() * (max - min);
    }

    public static class Time
    {
        public static float deltaTime;
        public static float time;
    }

    public static class Application
    {
        public static string version = "";
        public static bool salir;
        public static void Quit() { salir = true; }
        public static void OpenURL(string url) { Console.WriteLine("Abriendo " + url); }
    }

    public static class PlayerPrefs
    {
        internal static Dictionary<string, object> valores = new Dictionary<string, object>();
        public static string GetString(string clave, string defecto) => valores.TryGetValue(clave, out object v) ? (string)v : defecto;
        public static void SetString(string clave, string valor) { valores[clave] = valor; }
        public static int GetInt(string clave, int defecto) => valores.TryGetValue(clave, out object v) ? (int)v : defecto;
    }

    public static class Input
    {
        // No device: the typed commands press buttons by calling their handlers.
        public static bool GetButtonDown(string boton) => false;
    }
}
