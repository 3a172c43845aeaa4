using System;
using System.Collections.Generic;
using ObneTro.Lib.Unity.Log;
using UnityEngine;
using UnityEngine.UI;

namespace ObneTro.Miverel
{
    /// <summary>
    /// A popup with a head, a body and one button per action. Show puts it up as the object
    /// "PopUp" with the texts "Head" and "Body" and a child per action, named by its label; a
    /// press runs that action and closes the popup.
    /// </summary>
    public class DialogPopUp
    {
        public string Head { get; set; }
        public string Body { get; set; }

        private readonly List<KeyValuePair<string, Action>> actions = new List<KeyValuePair<string, Action>>();

        public void AddAction(string label, Action action)
        {
            actions.Add(new KeyValuePair<string, Action>(label, action));
        }

        public void Show()
        {
            Logging.Log("DialogPopUp: Show popup " + Head + ".");
            GameObject popup = new GameObject("PopUp");
            AddText(popup, "Head", Head);
            AddText(popup, "Body", Body);
            foreach (KeyValuePair<string, Action> action in actions)
            {
                Button button = AddText(popup, action.Key, action.Key).gameObject.AddComponent<Button>();
                button.onClick.AddListener(() =>
                {
                    Logging.Log("DialogPopUp: Pressed " + action.Key + ".");
                    UnityEngine.Object.Destroy(popup);
                    action.Value?.Invoke();
                });
            }
        }

        private static Text AddText(GameObject popup, string name, string text)
        {
            GameObject child = new GameObject(name);
            child.transform.SetParent(popup.transform);
            Text label = child.AddComponent<Text>();
            label.text = text;
            return label;
        }
    }
}
