/*
 * Plays voice clips and sound effects through two separate AudioSources with PlayOneShot. A voice
 * and an effect can therefore overlap, and repeated triggers layer instead of cutting each other
 * off. Card voices prefer a per-character clip from the card's characterVoices list and fall back
 * to the clip for the gender. Hurt and death voices choose by gender alone. Every public method
 * ends in Play, which does nothing when either the source or the clip is missing.
 */
using UnityEngine;

/// <summary>
/// 客户端音频管理（场景单例）
/// - 语音（出牌语音、受击、死亡）走 voiceSource，音效走 sfxSource，两路分开互不打断
/// - 一律用 PlayOneShot，连续触发时不会截断前一条
/// </summary>
public class AudioManager : MonoBehaviour
{
    public static AudioManager Instance;

    [Header("音源")]
    public AudioSource voiceSource;  // 语音
    public AudioSource sfxSource;    // 技能音效

    [Header("受击语音")]
    public AudioClip maleHurtVoice;
    public AudioClip femaleHurtVoice;

    [Header("死亡语音")]
    public AudioClip maleDeathVoice;
    public AudioClip femaleDeathVoice;

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// 出牌语音：优先使用该角色的专属语音，否则按性别使用通用语音
    /// </summary>
    public void PlayCardVoice(CardData card, Gender gender, string characterName)
    {
        if (card == null) return;

        AudioClip clip = null;
        if (card.characterVoices != null && !string.IsNullOrEmpty(characterName))
        {
            // The first entry whose name matches exactly and that has a clip wins; later
            // duplicates are never reached.
            foreach (var entry in card.characterVoices)
            {
                if (entry != null && entry.characterName == characterName && entry.voice != null)
                {
                    clip = entry.voice;
                    break;
                }
            }
        }
        if (clip == null)
        {
            // Any gender other than Male uses the female clip.
            clip = gender == Gender.Male ? card.voiceMale : card.voiceFemale;
        }

        // When neither the character list nor the gender clip gives a clip, nothing plays and
        // nothing is logged.
        if (clip == null) return;
        Debug.Log($"[AudioManager] 出牌语音: {card.cardName} ({characterName}, {gender}) → {clip.name}");
        Play(voiceSource, clip);
    }

    public void PlaySFX(AudioClip clip)
    {
        if (clip == null) return;
        Debug.Log($"[AudioManager] 音效: {clip.name}");
        Play(sfxSource, clip);
    }

    public void PlayHurtVoice(Gender gender)
    {
        AudioClip clip = gender == Gender.Male ? maleHurtVoice : femaleHurtVoice;
        if (clip == null) return;
        Debug.Log($"[AudioManager] 受击语音: {gender} → {clip.name}");
        Play(voiceSource, clip);
    }

    public void PlayDeathVoice(Gender gender)
    {
        AudioClip clip = gender == Gender.Male ? maleDeathVoice : femaleDeathVoice;
        if (clip == null) return;
        Debug.Log($"[AudioManager] 死亡语音: {gender} → {clip.name}");
        Play(voiceSource, clip);
    }

    private void Play(AudioSource source, AudioClip clip)
    {
        if (source == null || clip == null) return;
        source.PlayOneShot(clip);
    }
}
