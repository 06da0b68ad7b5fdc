/*
 * Shows one value of an owner WelnerixEvent on Unity UI elements each frame, chosen by type: a
 * supply quantity, a class property that can also drive a slider maximum, or the current weapon's
 * ammo. Awake caches the child Text, Image and Slider and defaults the owner to the object tagged
 * Player. Start hides the children in ammo mode. Update then reads the owner and writes into the
 * cached elements, drawing nothing while Owner is null.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Welnerix
{
    //Wyświetla stan Ownera: gdy type == 0 to jest jakiś symbol resources
    //gdy type == 1 to jest jakaś właściwość klasy
    //gdy type == 2 to uzbrojenie (amunicja bieżącej broni)
    public class WelnerixHud : MonoBehaviour
    {
        public WelnerixClasses curr_class;
        public WelnerixClasses max_class;
        public string class_symbol = string.Empty
            , class_varname = string.Empty
            , max_class_symbol = string.Empty
            , max_class_varname = string.Empty;

        public WelnerixEvent Owner;//Jeżeli null to znajdowany jest gameobject z tagiem Player
        public int type;//0-resources, 1-class, 2-weapon
        public int max_type;
        public float max_value = 100;
        public float curr_value;
        public float min_value;
        public string resource_symbol = string.Empty;
        Text m_Text;
        /// <summary>
        /// Ammo-mode flags: cw_name and cw_picture show the ammo supply's name and sprite, cw_ammo
        /// shows cw[0], cw_clips shows cw[1] and cw_ammofull shows cw[2] from GetCurrentAmmo.
        /// </summary>
        public bool cw_name, cw_picture = true, cw_clips, cw_ammo = true, cw_ammofull = true;
        Text m_TextCurr;
        Text m_TextTitle;
        Image m_Image;
        Slider m_Slider;
        // Use this for initialization
        void Awake()
        {
            //Wyciągam pomocnicze obiekty
            m_Text = GetComponentInChildren<Text>();
            // Only direct children are scanned, and the null checks keep the first child with each
            // name.
            foreach (Transform t in transform)
            {
                if (m_TextCurr == null && t.name == "VCount_curr")
                {
                    m_TextCurr = t.gameObject.GetComponent<Text>();
                }
                if (m_TextTitle == null && t.name == "VTitle")
                {
                    m_TextTitle = t.gameObject.GetComponent<Text>();
                }
                if (m_Image == null && t.name == "VImage")
                {
                    m_Image = t.gameObject.GetComponent<Image>();
                }
            }
            m_Slider = GetComponentInChildren<Slider>();
            // An Owner set in the Inspector is kept; an object named Pulpit gets no default owner,
            // so its Update returns at once.
            if (Owner == null)
            {
                if (name != "Pulpit")
                {
                    GameObject go = GameObject.FindGameObjectWithTag("Player");//Defaultowo Owner jest obiektem gracza
                    if (go)
                    {
                        Owner = go.GetComponent<WelnerixEvent>();
                    }
                }
            }
        }

        private void Start()
        {
            // Ammo mode starts with every direct child hidden, so elements appear only after
            // Update finds a weapon and enables them.
            if (type == 2)
            {
                foreach (Transform t in transform)
                {
                    t.gameObject.SetActive(false);
                }
            }
        }
        // Update is called once per frame
        void Update()
        {
            if (Owner == null)
            {
                return;
            }
            if (type == 0)
            {
                // The first supply with a matching symbol wins; with no match curr_value keeps its
                // previous value, so the label repeats the last quantity.
                for (int i = 0; i < Owner.Supplies.Count; i++)
                {
                    if (Owner.Supplies[i].symbol == resource_symbol)
                    {
                        curr_value = Owner.Supplies[i].quantity;
                        break;
                    }
                }
                m_Text.text = ((int)curr_value).ToString();
            }
            else if (type == 1)
            {
                curr_value = Owner.GetClassValueAsFloat(class_symbol, class_varname);
                // The maximum is re-read only when both max names are set; otherwise max_value and
                // the slider's maxValue stay as configured.
                if(max_class_symbol != string.Empty && max_class_varname != string.Empty)
                {
                    max_value = Owner.GetClassValueAsFloat(max_class_symbol, max_class_varname);
                    m_Slider.maxValue = max_value;
                }
                if (m_Text)
                {
                    m_Text.text = ((int)curr_value).ToString();
                }
                m_Slider.value = curr_value;
            }
            else if (type == 2)//type == 2
            {
                WelnerixEvent u = Owner.GetUseItem("weapon");
                float[] cw = Owner.GetCurrentAmmo(u);
                // Both of the first two slots equal to -1 hides the whole widget.
                if (cw[0] == -1 && cw[1] == -1)
                {
                    foreach (Transform t in transform)
                    {
                        t.gameObject.SetActive(false);
                    }
                }
                else
                {
                    // Children are matched to the cached elements by GameObject identity and
                    // enabled only when their flag asks; this branch never hides a child again.
                    foreach (Transform t in transform)
                    {
                        if (cw_name || cw_picture)
                        {
                            if (m_TextTitle != null && m_TextTitle.gameObject == t.gameObject)
                            {
                                m_TextTitle.text = u.currWeapon.AmmoSymbol;
                            }
                            // The supply database is scanned every frame; a matching supply's name
                            // replaces the AmmoSymbol written just above, so without a match the
                            // title shows the symbol.
                            foreach (WelnerixSupply supply in WelnerixCommon.Instance.welnerixDB.supply)
                            {
                                if (cw_picture && supply.picture != null && supply.symbol == u.currWeapon.AmmoSymbol && m_Image != null && m_Image.gameObject == t.gameObject)
                                {
                                    // The supply's own sprite is shown; no copy is made each frame.
                                    m_Image.sprite = supply.picture;
                                    t.gameObject.SetActive(true);
                                }
                                if (cw_name && supply.symbol == u.currWeapon.AmmoSymbol && m_TextTitle != null && m_TextTitle.gameObject == t.gameObject)
                                {
                                    m_TextTitle.text = supply.name;
                                    t.gameObject.SetActive(true);
                                }
                            }
                        }
                        if (cw_ammo && m_TextCurr != null && m_TextCurr.gameObject == t.gameObject)
                        {
                            t.gameObject.SetActive(true);
                            m_TextCurr.text = ((int)cw[0]).ToString();
                        }
                        if (cw_clips || cw_ammofull)
                        {
                            // The separator shows whenever either count after it is enabled.
                            if (t.name == "Separator")
                            {
                                t.gameObject.SetActive(true);
                            }
                        }
                        if (cw_clips && m_Text != null && m_Text.gameObject == t.gameObject)
                        {
                            t.gameObject.SetActive(true);
                            m_Text.text = ((int)cw[1]).ToString();
                        }
                        // This and the block above write the same m_Text, so with cw_clips and
                        // cw_ammofull both set the label ends on cw[2]; for cw = {12, 3, 48} it
                        // shows 48.
                        if (cw_ammofull && m_Text != null && m_Text.gameObject == t.gameObject)
                        {
                            t.gameObject.SetActive(true);
                            m_Text.text = ((int)cw[2]).ToString();
                        }
                    }
                }
            }
        }
    }

}
