/*
 * Holds scene references for a hero list parent, confirm and cancel buttons and a timer text, with
 * no logic of its own.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// HeroSelectPanelController 主要负责：
/// 在界面上绑定 heroListParent、confirmButton、cancelButton、timerText
/// </summary>
public class HeroSelectPanelController : MonoBehaviour
{
    public Transform heroListParent;
    public Button confirmButton;
    public Button cancelButton;
    public Text timerText;
}
