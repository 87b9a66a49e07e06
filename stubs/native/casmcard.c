/* Stand-in for CASMCARD.DLL (Castles reader API). Readers and cards come from the device file
   castles.txt: one line per reader, "reader name=card UID in hex" ("name=" when no card is on it). */
#include "devfile.h"

static const char *FILE_NAME = "castles.txt";
static char connected[128];

int CasEstablishContext(int scope, void *r1, void *r2, void **context) { *context = (void *)1; return 0; }
int CasReleaseContext(void *context) { return 0; }

int CasListReaders(void *context, unsigned char *groups, unsigned char *readers, int *length)
{
    return dev_list_readers(FILE_NAME, readers, length);
}

int CasConnect(void *context, const char *reader, int share, int protocols, void **card, void **protocol)
{
    long handle = dev_card(FILE_NAME, reader, NULL, NULL);
    if (!handle)
        return 1;
    snprintf(connected, sizeof connected, "%s", reader);
    *card = (void *)handle;
    *protocol = (void *)2;
    return 0;
}

int CasCLGetSN(void *card, unsigned char *buffer, int size, int *length)
{
    unsigned char uid[16];
    int len = 0;
    if (dev_card(FILE_NAME, connected, uid, &len) != (long)card || len > size)
        return 1;
    memcpy(buffer, uid, len);
    *length = len;
    return 0;
}

int CasDisconnect(void *card, int disposition) { connected[0] = 0; return 0; }
