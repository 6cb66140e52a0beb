/*
 * Tracks whether the player last used pointer or gamepad input, toggles cursor visibility and
 * announces each change through InputMethodSwapped. Start enables two serialized actions whose
 * performed callbacks switch Method only when it differs, so repeated input from the same device
 * raises no event. Awake reads the method from GameRestarter and OnDestroy writes it back, which
 * carries it across restarts whenever that object exists. The static instance refers to the most
 * recently awakened swapper.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;
using System;
using Goodies;
using Pawnbarian;

public class InputMethodSwapper : MonoBehaviour
{
    #region Fields

    [SerializeField] private InputAction pointerAction;
    [SerializeField] private InputAction gamepadAction;

    private InputMethod method;

    #endregion

    #region Properties

    public InputMethod Method { get => method; private set => method = value; }

    #endregion

    #region Components

    public enum InputMethod
    {
        Pointer, Gamepad
    }
    public event Action<InputMethod> InputMethodSwapped;

    public static InputMethodSwapper instance;

    #endregion

    #region Methods

    private void Awake() 
    {
        // Each Awake overwrites the static reference, so the last swapper to wake is the one
        // reached through instance.
        instance = this;

        if (GameRestarter.instance is not null) 
            Method = GameRestarter.instance.inputMethod;
    }
    private void Start() 
    {
        pointerAction.Enable();
        gamepadAction.Enable();

        pointerAction.performed += OnPointerActionPerformed;
        gamepadAction.performed += OnGamepadActionPerformed;
    }
    private void OnDestroy() 
    {
        pointerAction.Dispose();
        gamepadAction.Dispose();

        if (GameRestarter.instance is not null) 
            GameRestarter.instance.inputMethod = Method;
    }
    private void OnGamepadActionPerformed(InputAction.CallbackContext obj)
    {
        // Returning early keeps a stream of gamepad input from logging, hiding the cursor and
        // restarting the coroutine on every press.
        if (Method == InputMethod.Gamepad) return;

        Method = InputMethod.Gamepad;
        Debug.Log($"Input method swapped to {Method}");
        Cursor.visible = false;
        // The event is deferred to the end of the frame, so subscribers react after the gamepad's
        // input state has updated.
        StartCoroutine(InvokeInputMethodSwappedNextFrame());
    }
    private void OnPointerActionPerformed(InputAction.CallbackContext obj)
    {
        if (Method == InputMethod.Pointer) return;

        Method = InputMethod.Pointer;
        Debug.Log($"Input method performed to {Method}");
        Cursor.visible = true;
        StartCoroutine(InvokeInputMethodSwappedNextFrame());
        // Clearing the EventSystem selection drops any UI element the gamepad had focused once the
        // pointer takes over.
        EventSystem.current.SetSelectedGameObject(null);
    }

    /// <summary>
    /// Wait until the next frame so that gamepad input axis updates (<c>Gamepad.Initialize</c>).
    /// </summary>
    /// <returns></returns>
    private IEnumerator InvokeInputMethodSwappedNextFrame()
    {
        yield return CachedWaits.WaitForEndOfFrame;
        // Subscribers receive Method as it is at invocation time, so if two swaps happen in one
        // frame, both events report the latest method.
        InputMethodSwapped?.Invoke(Method);
    }

    #endregion
}
