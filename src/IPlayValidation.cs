/*
 * Declares a single check on a card play that takes its caster, target and card and returns a
 * string.
 */
using UnityEngine;
using TMPro;
using Unity.Netcode;
using Unity.Collections;
using DG.Tweening;
using DG.Tweening.Core.Enums;

public interface IPlayValidation
{
    string ValidatePlay(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card);
}
