// Stand-in for Unity's legacy UnityEngine.Input mouse calls, read from the Input System's virtual mouse.
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine
{
    public static class Input
    {
        public static Vector3 mousePosition => Mouse.current.position.ReadValue();
        public static bool GetMouseButton(int button) => Button(button).isPressed;
        public static bool GetMouseButtonDown(int button) => Button(button).wasPressedThisFrame;

        static ButtonControl Button(int button) =>
            button == 0 ? Mouse.current.leftButton : button == 1 ? Mouse.current.rightButton : Mouse.current.middleButton;
    }
}
