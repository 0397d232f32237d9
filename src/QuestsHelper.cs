/*
 * Maps quest IDs to icon sprites set up in the inspector.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;

using UnityEngine;

#pragma warning disable 0649

public class QuestsHelper : MonoBehaviour
{
    [Serializable]
    public class QuestView
    {
        public string ID;
        public Sprite Icon;
    }

    public List<QuestView> QuestsList = new List<QuestView>();

    [SerializeField]
    [DisableInEditorMode]
    [DisableInPlayMode]
    private int m_HaveNoIconQuestsCount;

    /// <summary>
    /// Returns null when no entry has the ID; with duplicate IDs, the first entry's icon is used.
    /// </summary>
    public Sprite GetQuestSprite(string id)
    {
        var questView = GetQuestById(id);
        if (questView == null) return null;
        
        return questView.Icon;
    }

    public QuestView GetQuestById(string id)
    {
        return QuestsList.Find(x => x.ID == id);
    }
}
