// Small working replacement of outside code: the ModalPanel of Unity's "modal window" tutorial,
// which the Welnerix scripts use for message boxes. It lives on an object that stays active;
// its modalPanelObject is shown only while a question is open.
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ModalPanel : MonoBehaviour
{
    public Text question;
    public Button yesButton, noButton, cancelButton;
    public GameObject modalPanelObject;
    static ModalPanel modalPanel;
    [System.NonSerialized] bool open;

    /// <summary>The panel in the scene, also when its object is inactive.</summary>
    public static ModalPanel Instance()
    {
        if (!modalPanel)
        {
            modalPanel = FindObjectOfType<ModalPanel>();
            if (!modalPanel) modalPanel = GameObject.all.SelectMany(g => g.GetComponents<ModalPanel>()).FirstOrDefault();
            if (!modalPanel) Debug.LogError("There needs to be one active ModalPanel script on a GameObject in your scene.");
        }
        return modalPanel;
    }

    void Awake() { if (!open && modalPanelObject != null) modalPanelObject.SetActive(false); }

    /// <summary>Shows the question with one button per non-null action; a press hides the panel, then runs the action.</summary>
    public void Choice(string question, UnityAction yesEvent, UnityAction noEvent, UnityAction cancelEvent)
    {
        open = true;
        if (this.question != null) this.question.text = question;
        Wire(yesButton, yesEvent);
        Wire(noButton, noEvent);
        Wire(cancelButton, cancelEvent);
        modalPanelObject.SetActive(true);
    }

    void Wire(Button button, UnityAction action)
    {
        if (button == null) return;
        button.onClick.RemoveAllListeners();
        if (action != null) { button.onClick.AddListener(ClosePanel); button.onClick.AddListener(action); }
        button.gameObject.SetActive(action != null);
    }

    public void ClosePanel()
    {
        open = false;
        if (modalPanelObject != null) modalPanelObject.SetActive(false);
    }
}
