/* Stand-in helper: opens a device file in $DEVICE_STANDINS_DIR (the current directory when unset). */
#ifndef DEVFILE_H
#define DEVFILE_H
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static void dev_path(char *path, size_t size, const char *name)
{
    const char *dir = getenv("DEVICE_STANDINS_DIR");
    snprintf(path, size, "%s/%s", dir && *dir ? dir : ".", name);
}

static FILE *dev_open(const char *name, const char *mode)
{
    char path[4096];
    dev_path(path, sizeof path, name);
    return fopen(path, mode);
}

static int dev_replace(const char *from, const char *to)
{
    char a[4096], b[4096];
    dev_path(a, sizeof a, from);
    dev_path(b, sizeof b, to);
    return rename(a, b) == 0;
}

#define MAX_READERS 8

/* Card reader file: one line per reader, "reader name=UID in hex" ("=" alone: no card). */
static int dev_readers(const char *file, char names[MAX_READERS][128], unsigned char uids[MAX_READERS][16], int lens[MAX_READERS])
{
    char line[512];
    int n = 0;
    FILE *f = dev_open(file, "r");
    if (!f)
        return 0;
    while (n < MAX_READERS && fgets(line, sizeof line, f))
    {
        char *eq = strchr(line, '=');
        if (!eq)
            continue;
        *eq = 0;
        snprintf(names[n], 128, "%s", line);
        lens[n] = 0;
        for (char *p = eq + 1; lens[n] < 16 && p[0] && p[1] && sscanf(p, "%2hhx", &uids[n][lens[n]]) == 1; p += 2)
            lens[n]++;
        n++;
    }
    fclose(f);
    return n;
}

/* Fills the multi-string "A\0B\0\0" of the reader names; with no buffer only the length is given. */
static int dev_list_readers(const char *file, unsigned char *buf, int *len)
{
    char names[MAX_READERS][128];
    unsigned char uids[MAX_READERS][16];
    int lens[MAX_READERS], need = 1, n = dev_readers(file, names, uids, lens);
    if (n == 0)
        return 1;
    for (int i = 0; i < n; i++)
        need += strlen(names[i]) + 1;
    if (buf)
    {
        if (*len < need)
            return 1;
        for (int i = 0; i < n; i++)
        {
            strcpy((char *)buf, names[i]);
            buf += strlen(names[i]) + 1;
        }
        *buf = 0;
    }
    *len = need;
    return 0;
}

/* The card on a reader: its handle (index + 1) and UID, or 0 when the reader is absent or empty. */
static long dev_card(const char *file, const char *reader, unsigned char *uid, int *len)
{
    char names[MAX_READERS][128];
    unsigned char uids[MAX_READERS][16];
    int lens[MAX_READERS], n = dev_readers(file, names, uids, lens);
    for (int i = 0; i < n; i++)
    {
        if ((reader == NULL || strcmp(names[i], reader) == 0) && lens[i] > 0)
        {
            if (uid)
                memcpy(uid, uids[i], lens[i]);
            if (len)
                *len = lens[i];
            return i + 1;
        }
    }
    return 0;
}
#endif
