/* Stand-in for WinIo.dll (raw port I/O). Each one-byte port lives in the device file winio.txt,
   one line per port: "<port hex> <value hex>", e.g. "223 01". Reads re-read the file; writes rewrite it. */
#include "devfile.h"
#include <pthread.h>

/* One lock for the process: every AppDomain and thread shares this file's read-modify-write. */
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

#define MAX_PORTS 64
static int ports[MAX_PORTS], values[MAX_PORTS], count;

static void load(void)
{
    FILE *f = dev_open("winio.txt", "r");
    count = 0;
    if (!f)
        return;
    while (count < MAX_PORTS && fscanf(f, "%x %x", &ports[count], &values[count]) == 2)
        count++;
    fclose(f);
}

int InitializeWinIo(void) { return 1; }
void ShutdownWinIo(void) { }

int GetPortVal(short port, int *value, unsigned char size)
{
    pthread_mutex_lock(&lock);
    load();
    *value = 0;
    for (int i = 0; i < count; i++)
        if (ports[i] == (unsigned short)port)
            *value = values[i] & 0xFF;
    pthread_mutex_unlock(&lock);
    return 1;
}

static int write_port(short port, int value);

int SetPortVal(short port, int value, unsigned char size)
{
    pthread_mutex_lock(&lock);
    int done = write_port(port, value);
    pthread_mutex_unlock(&lock);
    return done;
}

static int write_port(short port, int value)
{
    int i;
    load();
    for (i = 0; i < count && ports[i] != (unsigned short)port; i++)
        ;
    if (i == MAX_PORTS)
        return 0;
    if (i == count)
        count++;
    ports[i] = (unsigned short)port;
    values[i] = value & 0xFF;
    /* Written to a new file that then replaces the old one, so a poll never reads half a file. */
    FILE *f = dev_open("winio.txt.new", "w");
    if (!f)
        return 0;
    for (i = 0; i < count; i++)
        fprintf(f, "%x %02x\n", ports[i], values[i]);
    fclose(f);
    return dev_replace("winio.txt.new", "winio.txt");
}
