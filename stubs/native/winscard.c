/* Stand-in for WINSCARD.DLL (PC/SC, HID readers). Readers and cards come from the device file
   winscard.txt: one line per reader, "reader name=card UID in hex" ("name=" when no card is on it).
   SCardTransmit answers the get-UID command FF CA 00 00 00 with the UID and 90 00. */
#include "devfile.h"

static const char *FILE_NAME = "winscard.txt";
static char connected[128];

int SCardEstablishContext(unsigned int scope, int r1, int r2, void **context) { *context = (void *)1; return 0; }
int SCardReleaseContext(void *context) { return 0; }

int SCardListReadersA(void *context, unsigned char *groups, unsigned char *readers, int *length)
{
    return dev_list_readers(FILE_NAME, readers, length);
}

int SCardConnectA(void *context, const char *reader, unsigned int share, unsigned int protocols, void **card, unsigned int *protocol)
{
    long handle = dev_card(FILE_NAME, reader, NULL, NULL);
    if (!handle)
        return 0x8010000C; /* no smart card */
    snprintf(connected, sizeof connected, "%s", reader);
    *card = (void *)handle;
    *protocol = 2;
    return 0;
}

int SCardTransmit(void *card, void *sendPci, const unsigned char *send, unsigned int sendLength,
                  void *recvPci, unsigned char *recv, unsigned int *recvLength)
{
    static const unsigned char GET_UID[] = { 0xFF, 0xCA, 0x00, 0x00, 0x00 };
    unsigned char uid[16];
    int len = 0;
    if (dev_card(FILE_NAME, connected, uid, &len) != (long)card)
        return 0x80100069; /* card removed */
    if (sendLength != 5 || memcmp(send, GET_UID, 5) != 0)
    {
        recv[0] = 0x6D; recv[1] = 0x00; /* instruction not supported */
        *recvLength = 2;
        return 0;
    }
    memcpy(recv, uid, len);
    recv[len] = 0x90; recv[len + 1] = 0x00;
    *recvLength = len + 2;
    return 0;
}

int SCardDisconnect(void *card, unsigned int disposition) { connected[0] = 0; return 0; }
