/*
 * Base card reader whose virtual members do nothing useful: it lists no readers, never connects
 * and returns a null serial. Subclasses override each member to drive real hardware.
 */
using System;
using System.Collections.Generic;

namespace Melvorix.Hardware
{
    public class CardReader
    {
        public CardReader()
        {
        }

        ~CardReader()
        {
        }

        public virtual List<String> ListCardReaders()
        {
            return new List<string>();
        }

        public virtual void DisconnectFromCard()
        {
        }

        public virtual bool ConnectToCard(string card)
        {
            return false;
        }

        public virtual string GetSerial()
        {
            return null;
        }
    }
}
