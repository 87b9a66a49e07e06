/* Stand-in for be18x_sdk.dll (Onyx terminal SDK). State lives in the device file be18x.txt, lines
   "key=0|1": a person sets hook (1 = hook engaged) and lcdbutton; the SDK writes led and backlight. */
#include "devfile.h"

static int get(const char *key)
{
    char line[128];
    int value = 0;
    size_t n = strlen(key);
    FILE *f = dev_open("be18x.txt", "r");
    if (!f)
        return 0;
    while (fgets(line, sizeof line, f))
        if (strncmp(line, key, n) == 0 && line[n] == '=')
            value = atoi(line + n + 1);
    fclose(f);
    return value;
}

static int set(const char *key, int value)
{
    const char *keys[] = { "hook", "lcdbutton", "led", "backlight" };
    int values[4];
    for (int i = 0; i < 4; i++)
        values[i] = strcmp(keys[i], key) == 0 ? value : get(keys[i]);
    FILE *f = dev_open("be18x.txt.new", "w");
    if (!f)
        return 0;
    for (int i = 0; i < 4; i++)
        fprintf(f, "%s=%d\n", keys[i], values[i]);
    fclose(f);
    return dev_replace("be18x.txt.new", "be18x.txt");
}

void *onyxSdkOpen(void) { return (void *)1; }
void *onyxSdkClose(void) { return NULL; }
int onyxGetHookEn(void *sdk) { return get("hook"); }
int onyxGetLCDOnOffButton(void *sdk) { return get("lcdbutton"); }
int onyxSetLCDBacklight(void *sdk, int on) { return set("backlight", on != 0); }
int onyxSetPhoneLED(void *sdk, int on) { return set("led", on != 0); }
