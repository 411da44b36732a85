/*
 * Helpers for Web Forms pages. Two methods work out which control raised a postback, using the
 * request's __EVENTTARGET value and the form keys. Extension methods change a list's selection
 * only when the value exists, and add or remove one CSS class in a control's space-separated class
 * list.
 */
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace EvriRen.Modules.LanraVexNews
{
    public static class ControlMethods
    {
        public static Control GetPostBackControl(Page page)
        {

            Control control = null;
            // A non-empty __EVENTTARGET names the control directly; otherwise a plain Button posts
            // its own name as a form key, so the first form key that resolves to a Button is
            // taken.
            string ctrlname = page.Request.Params.Get("__EVENTTARGET");
            if (ctrlname != null && ctrlname != string.Empty)
            {
                control = page.FindControl(ctrlname);
            }
            else
            {
                foreach (string ctl in page.Request.Form)
                {
                    Control c = page.FindControl(ctl);
                    if (c is System.Web.UI.WebControls.Button)
                    {
                        control = c;
                        break;
                    }
                }
            }
            return control;
        }

        public static bool IsPostBackControl(Page page, string ID)
        {
            // Matching is by suffix because rendered form keys carry naming-container prefixes,
            // e.g. a key ending in "btnSave" matches ID "btnSave"; the first matching key wins.
            string buttonID = page.Request.Form.AllKeys.Where(key => !string.IsNullOrEmpty(key) && key.EndsWith(ID)).FirstOrDefault();

            if (string.IsNullOrEmpty(buttonID))
            {
                // LinkButtons post through __EVENTTARGET instead of a form key of their own.
                string eventTarget = page.Request.Params.Get("__EVENTTARGET");
                if (!string.IsNullOrEmpty(eventTarget) && eventTarget.EndsWith(ID))
                {
                    buttonID = eventTarget;
                }
            }

            if (string.IsNullOrEmpty(buttonID))
            {
                return false;
            }

            Control control = page.FindControl(buttonID);

            if (control is Button)
            {
                return true;
            }
            else if (control is LinkButton)
            {
                return true;
            }
            
            return false;
        }

        public static void SetRadioButtonListValue(this RadioButtonList radioButtonList, string selectedValue)
        {
            // Setting SelectedValue to a value not in Items would throw, so an unknown value
            // leaves the current selection unchanged.
            if (radioButtonList.Items.FindByValue(selectedValue) != null)
            {
                radioButtonList.SelectedValue = selectedValue;
            }
        }

        public static void SetDropDownListValue(this DropDownList dropDownList, string selectedValue)
        {
            if (dropDownList.Items.FindByValue(selectedValue) != null)
            {
                dropDownList.SelectedValue = selectedValue;
            }
        }

        public static void RemoveCssClass(this WebControl control, string css)
        {
            // Drops every exact occurrence of the class, e.g. removing "a" from "a b a" gives "b".
            control.CssClass = string.Join(" ", control.CssClass.Split(' ').Where(x => x != css).ToArray());
        }
        
        public static void AddCssClass(this WebControl control, string css)
        {
            // Removing first keeps the class from appearing twice, and the class then goes in
            // front, e.g. adding "x" to "a x" gives "x a".
            RemoveCssClass(control, css);
            css = css + " " + control.CssClass;
            control.CssClass = css;
        }
    }
}
