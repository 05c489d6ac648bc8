/*
 * Gives GameObjects one way to read and write text and alpha across several UI component types.
 * The static constructor reflects over this class's own public static methods and records, as
 * supported types, the first-parameter type of each Set or Get overload. The GameObject-level
 * getters and setters walk that list, take the first type the object has, and return a delegate
 * that calls the matching overload through reflection. The Try variants run that delegate at once,
 * log any exception and return false instead of throwing. A new public overload named Set… or Get…
 * therefore registers its component type automatically.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class TextComponentExtension
{
    /// <summary>
    /// These names must match the overload names below, because lookups find the overloads by name.
    /// </summary>
    private const string EXTENSION_TEXT_SETTER_NAME = "SetText";
    private const string EXTENSION_TEXT_GETTER_NAME = "GetText";
    private const string EXTENSION_ALPHA_SETTER_NAME = "SetAlpha";
    private const string EXTENSION_ALPHA_GETTER_NAME = "GetAlpha";
    /// <summary>
    /// The order comes from reflection and is not specified, yet it decides which component is used
    /// when a GameObject has several supported ones.
    /// </summary>
    public static readonly List<Type> supportedComponentTypes;

    static TextComponentExtension()
    {
        if (supportedComponentTypes == null)
        {
            var staticMethods = typeof(TextComponentExtension).GetMethods(BindingFlags.Public | BindingFlags.Static);
            supportedComponentTypes = new List<Type>();
            foreach (var method in staticMethods)
            {
                if (IsValidMethod(method))
                {
                    // The first parameter is the extended component; Set and Get overloads share
                    // types, so duplicates are skipped.
                    Type t = method.GetParameters()[0].ParameterType;
                    if (!supportedComponentTypes.Contains(t))
                        supportedComponentTypes.Add(t);
                }
            }
        }
    }

    /// <summary>
    /// GetTextSetter starts with Get but contains Setter and is rejected; TrySetText fails the
    /// prefix test; SetText(TextMesh) passes and adds TextMesh.
    /// </summary>
    private static bool IsValidMethod(MethodInfo method)
    {
        if (method.GetParameters().Length <= 0)
        {
            return false;
        }

        string methodName = method.Name;
        return (methodName.StartsWith("Set", StringComparison.Ordinal) || methodName.StartsWith("Get", StringComparison.Ordinal))
               && !methodName.Contains("Generic")
               && !methodName.Contains("Setter")
               && !methodName.Contains("Getter");
    }

    private static Action<T> GetSetterGeneric<T>(this GameObject gameObject, string setterName)
    {
        // Returns the first type found on the GameObject, or null when none of the supported types
        // is present.
        foreach (Type t in supportedComponentTypes)
        {
            Action<T> pickedAction = gameObject.GetSetterGeneric<T>(t, setterName);
            if (pickedAction != null)
            {
                return pickedAction;
            }
        }

        return null;
    }

    private static Func<T> GetGetterGeneric<T>(this GameObject gameObject, string getterName)
    {
        foreach (Type t in supportedComponentTypes)
        {
            Func<T> pickedFunction = gameObject.GetGetterGeneric<T>(t, getterName);
            if (pickedFunction != null)
            {
                return pickedFunction;
            }
        }

        return null;
    }

    private static Action<T> GetSetterGeneric<T>(this GameObject gameObject, Type t, string setterName)
    {
        // The delegate binds the component found now and keeps calling it later.
        Component component = gameObject.GetComponent(t);
        if (component != null)
        {
            // Picks the overload whose parameters are exactly the component type and the value
            // type.
            var setMethod = typeof(TextComponentExtension).GetMethod(setterName, new Type[] { t, typeof(T) });
            return (T value) => { setMethod.Invoke(null, new object[] { component, value }); };
        }

        return null;
    }

    private static Func<T> GetGetterGeneric<T>(this GameObject gameObject, Type t, string getterName)
    {
        Component component = gameObject.GetComponent(t);
        if (component != null)
        {
            var getMethod = typeof(TextComponentExtension).GetMethod(getterName, new Type[] { t });
            // The reflected result is cast to T, so T must match the overload's return type.
            return () => { return (T) getMethod.Invoke(null, new object[] { component }); };
        }

        return null;
    }

    /// <summary>
    /// Returns false both when no supported component exists and when lookup or the setter throws;
    /// exceptions are logged.
    /// </summary>
    private static bool TrySetValueGeneric<T>(this GameObject gameObject, string setterName, T value)
    {
        try
        {
            Action<T> pickedAction = gameObject.GetSetterGeneric<T>(setterName);
            if (pickedAction != null)
            {
                pickedAction(value);
                return true;
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }

        return false;
    }

    private static bool TryGetValueGeneric<T>(this GameObject gameObject, string getterName, out T result)
    {
        try
        {
            Func<T> pickedFunction = gameObject.GetGetterGeneric<T>(getterName);
            if (pickedFunction != null)
            {
                result = pickedFunction();
                return true;
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }

        // On failure the result is T's default: 0 for alpha, null for text.
        result = default(T);
        return false;
    }

    public static Action<float> GetTextAlphaSetter(this GameObject gameObject)
    {
        return gameObject.GetSetterGeneric<float>(EXTENSION_ALPHA_SETTER_NAME);
    }

    public static bool TrySetTextAlpha(this GameObject gameObject, float alpha)
    {
        return gameObject.TrySetValueGeneric(EXTENSION_ALPHA_SETTER_NAME, alpha);
    }

    public static void SetAlpha(this TextMesh component, float alpha)
    {
        // Only the alpha channel changes; red, green and blue are kept.
        component.color = new Color(component.color.r, component.color.g, component.color.b, alpha);
    }

    public static void SetAlpha(this Text component, float alpha)
    {
        component.color = new Color(component.color.r, component.color.g, component.color.b, alpha);
    }

    public static void SetAlpha(this Button component, float alpha)
    {
        // A Button's alpha goes only to a legacy Text child; without one nothing changes.
        Text text = component.GetComponentInChildren<Text>();
        if (text != null)
        {
            text.SetAlpha(alpha);
        }
    }

    public static void SetAlpha(this TMP_Text component, float alpha)
    {
        // TMP_Text exposes alpha directly.
        component.alpha = alpha;
    }

    public static Action<string> GetTextSetter(this GameObject gameObject)
    {
        return gameObject.GetSetterGeneric<string>(EXTENSION_TEXT_SETTER_NAME);
    }

    public static bool TrySetText(this GameObject gameObject, string text)
    {
        return gameObject.TrySetValueGeneric(EXTENSION_TEXT_SETTER_NAME, text);
    }

    public static void SetText(this TextMesh component, string text)
    {
        component.text = text;
    }

    public static void SetText(this Text component, string text)
    {
        component.text = text;
    }

    public static void SetText(this Button component, string text)
    {
        // As with alpha, only a legacy Text child receives the text.
        Text t = component.GetComponentInChildren<Text>();
        if (t != null)
        {
            t.SetText(text);
        }
    }

    public static void SetText(this TMP_Text component, string text)
    {
        component.text = text;
    }

    public static void SetText(this TouchTooltipTrigger component, string text)
    {
        // Makes a tooltip's text settable through the same GameObject helpers.
        component.tooltipText = text;
    }

    public static Func<string> GetTextGetter(this GameObject gameObject)
    {
        return gameObject.GetGetterGeneric<string>(EXTENSION_TEXT_GETTER_NAME);
    }

    public static bool TryGetText(this GameObject gameObject, out string text)
    {
        return gameObject.TryGetValueGeneric(EXTENSION_TEXT_GETTER_NAME, out text);
    }

    public static string GetText(this TextMesh component)
    {
        return component.text;
    }

    public static string GetText(this Text component)
    {
        return component.text;
    }

    public static string GetText(this Button component)
    {
        Text t = component.GetComponentInChildren<Text>();
        if (t != null)
        {
            return t.GetText();
        }

        // A Button without a legacy Text child yields null text.
        return null;
    }

    public static Func<float> GetTextAlphaGetter(this GameObject gameObject)
    {
        return gameObject.GetGetterGeneric<float>(EXTENSION_ALPHA_GETTER_NAME);
    }

    public static bool TryGetTextAlpha(this GameObject gameObject, out float alpha)
    {
        return gameObject.TryGetValueGeneric(EXTENSION_ALPHA_GETTER_NAME, out alpha);
    }

    public static float GetAlpha(this TextMesh component)
    {
        return component.color.a;
    }

    public static float GetAlpha(this Text component)
    {
        return component.color.a;
    }

    public static float GetAlpha(this Button component)
    {
        Text t = component.GetComponentInChildren<Text>();
        if (t != null)
        {
            return t.GetAlpha();
        }

        // Unlike GetText, a Button without a Text child throws here; the Try helpers log this and
        // return false.
        throw new Exception("Unabled to find subcomponent " + typeof(Text) + " in " + component.ToString());
    }

    public static float GetAlpha(this TMP_Text component)
    {
        return component.alpha;
    }
}
