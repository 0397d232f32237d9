/*
 * Acts as one scroll row that chooses among its serialized sections by the first mail's type,
 * switches to that section, and passes the same data on to it so the section draws the row.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;
public class DeskPopupMailItem : TogglebleController, IInfinityScrollItem
{
    [System.Serializable]
    public class MailSectionData
    {
        public Toggleble Section;

        public UserMail.Enum[] MailTypes;
    }

    [SerializeField] private MailSectionData[] m_MailSectionsData;
    [DisableInPlayMode, DisableInEditorMode, SerializeField] private Data data;
    public object Item
    {
        get
        {
            return data;
        }

        set
        {
            if (data != value)
            {
                data = (Data)value;
                // Matches each section's MailTypes by enum name against the first mail's type
                // string. It needs at least one mail and a section that matches, because First
                // throws otherwise.
                var section = m_MailSectionsData.First(x => x.MailTypes.Any(y => y.ToString() == data.Mails[0].type));
                SetCurrentTogglable(section.Section);
                section.Section.GetComponent<IInfinityScrollItem>().Item = data;
            }
        }
    }

    public class Data
    {
        public List<UserMail> Mails = new List<UserMail>();
    }
}
