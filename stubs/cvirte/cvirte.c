/*
 * Stand-in for the LabWindows/CVI run-time engine (cvirte.dll): the nine User Interface
 * Library functions that the add-in's CviRuntime calls, built into libcvirte.so, where
 * Mono finds it for DllImport("cvirte.dll"). It is not the engine: it reads a .uir written
 * in a text form of its own, an INI-like file of sections and "key = value" lines:
 *
 *   [Panel 1]                    panel resource 1
 *   Callback = MainPanelCB       the panel's callback
 *   Control 2 = QuitCB           control 2 and its callback
 *   Control 3 =                  control 3, without a callback
 *   [Panel 1 Control 3 Page 0]   page 0 of panel 1's tab control 3, read like a panel
 *   Control 2 = PageCB
 *   [Menu Bar 1]                 menu bar resource 1
 *   Item 2 =                     menu or menu item 2, without a callback
 *   Item 3 = OpenCB
 *
 * As in the engine, LoadPanel and LoadMenuBar give a positive handle or a negative error,
 * an ID that a panel or menu bar doesn't have gives -13, and discarding a panel discards
 * its tab pages.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define ATTR_CALLBACK_NAME         511
#define ATTR_CALLBACK_NAME_LENGTH  512

#define UIE_NO_ERROR            0
#define UIE_BAD_HANDLE         -4
#define UIE_FILE_ERROR         -5
#define UIE_RESOURCE_NOT_FOUND -6
#define UIE_INVALID_ID        -13
#define UIE_INVALID_ATTRIBUTE -14

#define MAX_HANDLES 256
#define MAX_LINE    512

typedef struct {
    int used;
    int parent;                 /* handle of the panel owning a tab page, else 0 */
    char *text;                 /* the whole .uir */
    char section[MAX_LINE];     /* the section that this handle reads */
} Resource;

static Resource resources[MAX_HANDLES];

static char *ReadFile(const char *filename)
{
    FILE *file = fopen(filename, "rb");
    char *text;
    long size;

    if (file == NULL)
        return NULL;
    fseek(file, 0, SEEK_END);
    size = ftell(file);
    fseek(file, 0, SEEK_SET);
    text = malloc(size + 1);
    size = (long)fread(text, 1, size, file);
    text[size] = '\0';
    fclose(file);
    return text;
}

static void Trim(char *s)
{
    size_t start = strspn(s, " \t\r\n");
    size_t end;

    memmove(s, s + start, strlen(s + start) + 1);
    end = strlen(s);
    while (end > 0 && strchr(" \t\r\n", s[end - 1]) != NULL)
        s[--end] = '\0';
}

/* Finds key in section. Returns 1 and copies its value (or, with a NULL key, returns 1
   when the section exists); returns 0 when it is absent. */
static int Lookup(const char *text, const char *section, const char *key, char *value)
{
    char line[MAX_LINE];
    int inSection = 0;
    const char *p = text;

    while (*p != '\0') {
        size_t len = strcspn(p, "\n");
        char *equals;

        if (len >= MAX_LINE)
            len = MAX_LINE - 1;
        memcpy(line, p, len);
        line[len] = '\0';
        p += strcspn(p, "\n");
        if (*p == '\n')
            p++;
        Trim(line);
        if (line[0] == '[') {
            char *close = strchr(line, ']');
            if (close != NULL)
                *close = '\0';
            inSection = strcmp(line + 1, section) == 0;
            if (inSection && key == NULL)
                return 1;
            continue;
        }
        equals = strchr(line, '=');
        if (!inSection || key == NULL || equals == NULL)
            continue;
        *equals = '\0';
        Trim(line);
        if (strcmp(line, key) == 0) {
            strcpy(value, equals + 1);
            Trim(value);
            return 1;
        }
    }
    return 0;
}

static int NewHandle(char *text, const char *section, int parent)
{
    int handle;

    if (!Lookup(text, section, NULL, NULL))
        return UIE_RESOURCE_NOT_FOUND;
    for (handle = 1; handle < MAX_HANDLES; handle++) {
        if (!resources[handle].used) {
            resources[handle].used = 1;
            resources[handle].parent = parent;
            resources[handle].text = text;
            snprintf(resources[handle].section, MAX_LINE, "%s", section);
            return handle;
        }
    }
    return UIE_BAD_HANDLE;
}

static int Load(const char *filename, const char *format, int resourceId)
{
    char section[MAX_LINE];
    char *text = ReadFile(filename);
    int handle;

    if (text == NULL)
        return UIE_FILE_ERROR;
    snprintf(section, MAX_LINE, format, resourceId);
    handle = NewHandle(text, section, 0);
    if (handle < 0)
        free(text);
    return handle;
}

static int IsValid(int handle)
{
    return handle > 0 && handle < MAX_HANDLES && resources[handle].used;
}

static int Discard(int handle)
{
    int child;

    if (!IsValid(handle))
        return UIE_BAD_HANDLE;
    for (child = 1; child < MAX_HANDLES; child++)
        if (resources[child].used && resources[child].parent == handle)
            Discard(child);
    if (resources[handle].parent == 0)
        free(resources[handle].text);
    resources[handle].used = 0;
    return UIE_NO_ERROR;
}

/* Answers a callback attribute of key in the handle's section. */
static int GetCallbackAttribute(int handle, const char *key, int attribute, void *value)
{
    char callback[MAX_LINE];

    if (!IsValid(handle))
        return UIE_BAD_HANDLE;
    if (!Lookup(resources[handle].text, resources[handle].section, key, callback))
        return UIE_INVALID_ID;
    if (attribute == ATTR_CALLBACK_NAME_LENGTH)
        *(int *)value = (int)strlen(callback);
    else if (attribute == ATTR_CALLBACK_NAME)
        strcpy((char *)value, callback);
    else
        return UIE_INVALID_ATTRIBUTE;
    return UIE_NO_ERROR;
}

int LoadPanel(int parentPanelHandle, const char *filename, int panelResourceId)
{
    return Load(filename, "Panel %d", panelResourceId);
}

int LoadMenuBar(int destinationPanelHandle, const char *filename, int menuBarResourceId)
{
    return Load(filename, "Menu Bar %d", menuBarResourceId);
}

int DiscardPanel(int panelHandle)
{
    return Discard(panelHandle);
}

int DiscardMenuBar(int menuBarHandle)
{
    return Discard(menuBarHandle);
}

int GetPanelAttribute(int panelHandle, int panelAttribute, void *attributeValue)
{
    int result = GetCallbackAttribute(panelHandle, "Callback", panelAttribute, attributeValue);

    /* A panel without a callback line has an empty callback name. */
    if (result == UIE_INVALID_ID) {
        if (panelAttribute == ATTR_CALLBACK_NAME_LENGTH)
            *(int *)attributeValue = 0;
        else
            *(char *)attributeValue = '\0';
        result = UIE_NO_ERROR;
    }
    return result;
}

int GetCtrlAttribute(int panelHandle, int controlId, int controlAttribute, void *attributeValue)
{
    char key[MAX_LINE];

    snprintf(key, MAX_LINE, "Control %d", controlId);
    return GetCallbackAttribute(panelHandle, key, controlAttribute, attributeValue);
}

int GetMenuBarAttribute(int menuBarHandle, int menuOrMenuItemId, int menuBarAttribute, void *attributeValue)
{
    char key[MAX_LINE];

    snprintf(key, MAX_LINE, "Item %d", menuOrMenuItemId);
    return GetCallbackAttribute(menuBarHandle, key, menuBarAttribute, attributeValue);
}

int GetPanelHandleFromTabPage(int panelHandle, int controlId, int index, int *tabPanelHandle)
{
    char section[MAX_LINE];
    int handle;

    if (!IsValid(panelHandle))
        return UIE_BAD_HANDLE;
    snprintf(section, MAX_LINE, "%s Control %d Page %d", resources[panelHandle].section, controlId, index);
    handle = NewHandle(resources[panelHandle].text, section, panelHandle);
    if (handle < 0)
        return handle;
    *tabPanelHandle = handle;
    return UIE_NO_ERROR;
}

int SetSystemAttribute(int systemAttribute, int attributeValue)
{
    return UIE_NO_ERROR;
}
