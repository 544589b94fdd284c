/*
 * Extension and helper methods for WPF controls. Refresh makes pending UI work get drawn.
 * DodajLogListBox appends a timestamped, colour-coded entry to a log list box. Once the list box
 * holds more than 3000 entries, the list is handed to the Logs writer that matches the log type
 * and then emptied.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace eLinker
{
    public static class FunkcjeUI
    {

        public static void Refresh(this UIElement uiElement)
        {
            // Invoking an empty delegate at Render priority makes the synchronous Invoke return
            // only after the dispatcher has handled queued work of that priority or higher. This
            // lets changes made during a long UI-thread operation get drawn. The BeginInvoke that
            // follows only queues a delegate and does not wait.
            Action emptyDelegate = delegate { };
            uiElement.Dispatcher.Invoke(DispatcherPriority.Render, emptyDelegate);
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Render, emptyDelegate);
        }

        public static void DodajLogListBox(ListBox listBox, WiadomoscLoga wiadomosc, ETypyLogow typLogow = ETypyLogow.Brak)
        {

            // The check runs before the new entry is added. For example, with 3001 items the list
            // is flushed and cleared, and this call leaves it holding just the new entry.
            if (listBox.Items.Count > 3000)
            {
                if (typLogow == ETypyLogow.TW_ShopToErp)
                {
                    Logs.Zapisz_Prod_ShopToErp(listBox.Items).ConfigureAwait(false);
                }
                else if (typLogow == ETypyLogow.TW_ErpToShop)
                {
                    Logs.Zapisz_Prod_ErpToShop(listBox.Items).ConfigureAwait(false);
                }
                else if (typLogow == ETypyLogow.STANY_ErpToShop)
                {
                    Logs.Zapisz_Stock_ErpToShop(listBox.Items).ConfigureAwait(false);
                }
                else if (typLogow == ETypyLogow.ZAM_ShopToErp)
                {
                    Logs.Zapisz_Orders_ShopToErp(listBox.Items).ConfigureAwait(false);
                }
                else if (typLogow == ETypyLogow.ZAM_ErpToShop)
                {
                    Logs.Zapisz_Orders_ErpToShop(listBox.Items).ConfigureAwait(false);
                }
                // The list is cleared for every type. With ETypyLogow.Brak, or any type without a
                // branch above, the old entries are dropped without being saved.
                listBox.Items.Clear();
            }



            ListBoxItem itm = new ListBoxItem();
            // The timestamp uses DateTime.Now in the current culture's default format.
            itm.Content = DateTime.Now.ToString() + ": ";
            switch (wiadomosc.RodzajInfo)
            {
                case ERodzajInfo.Blad:
                    itm.Content += "[BŁĄD] ";
                    itm.Foreground = UstawieniaGlobalne.KolorBledu;
                    break;
                case ERodzajInfo.Ostrzezenie:
                    itm.Content += "[OSTRZEŻENIE] ";
                    itm.Foreground = UstawieniaGlobalne.KolorOstrzezenia;
                    break;
                case ERodzajInfo.Sukces:
                    itm.Foreground = UstawieniaGlobalne.KolorSukces;
                    break;
                // BrakAkcji entries keep the default colour and are marked only by bold text.
                // Sukces entries get a colour but no text prefix.
                case ERodzajInfo.BrakAkcji:
                    itm.FontWeight = System.Windows.FontWeights.Bold;
                    break;
                default:
                    break;
            }
            itm.Content += wiadomosc.Wiadomosc;
            listBox.Items.Add(itm);
            // Scrolling to the last item keeps the newest entry visible after each add.
            listBox.ScrollIntoView(listBox.Items[listBox.Items.Count - 1]);
        }
    }
}
