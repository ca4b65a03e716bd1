/* stubs/kernel32: stands in for the two profile functions of Windows' kernel32 that AmazingCallouts.IniFile calls,
   WritePrivateProfileString and GetPrivateProfileString, so that INI files are read and written here. The build
   compiles it into libkernel32.so beside LAcallouts.dll. */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

struct lookup
{
    const char *line;     /* the key's line, or NULL */
    const char *line_end; /* the end of that line's text */
    const char *value;    /* where the key's value starts */
    const char *insert;   /* where a new key of the section goes, or NULL when there is no such section */
};

static char *load(const char *path)
{
    FILE *file = fopen(path, "rb");
    if (!file)
        return NULL;
    fseek(file, 0, SEEK_END);
    long length = ftell(file);
    rewind(file);
    char *text = malloc(length + 1);
    text[fread(text, 1, length, file)] = '\0';
    fclose(file);
    return text;
}

static const char *trim_end(const char *start, const char *end)
{
    while (end > start && isspace((unsigned char)end[-1]))
        end--;
    return end;
}

static int same(const char *start, const char *end, const char *name)
{
    end = trim_end(start, end);
    return (size_t)(end - start) == strlen(name) && strncasecmp(start, name, end - start) == 0;
}

static struct lookup find(const char *text, const char *section, const char *key)
{
    struct lookup found = { NULL, NULL, NULL, NULL };
    int in_section = 0;
    const char *line = text;
    while (*line)
    {
        const char *end = strchr(line, '\n');
        const char *next = end ? end + 1 : line + strlen(line);
        if (!end)
            end = next;
        const char *start = line;
        while (start < end && isspace((unsigned char)*start))
            start++;
        const char *close = start < end && *start == '[' ? memchr(start, ']', end - start) : NULL;
        if (close)
        {
            if (in_section)
                return found;
            in_section = same(start + 1, close, section);
            if (in_section)
                found.insert = next;
        }
        else if (in_section && start < end)
        {
            const char *equals = memchr(start, '=', end - start);
            if (equals && !found.line && same(start, equals, key))
            {
                found.line = line;
                found.line_end = end;
                found.value = equals + 1;
            }
            found.insert = next;
        }
        line = next;
    }
    return found;
}

/* Sets key=value in [section], making the section or the file when missing and keeping every other line. */
long WritePrivateProfileString(const char *section, const char *key, const char *value, const char *path)
{
    char *text = load(path);
    if (!text)
        text = calloc(1, 1);
    struct lookup found = find(text, section, key);
    FILE *file = fopen(path, "wb");
    if (!file)
    {
        free(text);
        return 0;
    }
    if (found.line)
    {
        fwrite(text, 1, found.line - text, file);
        fprintf(file, "%s=%s", key, value);
        fputs(found.line_end, file);
    }
    else
    {
        const char *at = found.insert ? found.insert : text + strlen(text);
        fwrite(text, 1, at - text, file);
        if (at > text && at[-1] != '\n')
            fputc('\n', file);
        if (!found.insert)
            fprintf(file, "[%s]\n", section);
        fprintf(file, "%s=%s\n", key, value);
        fputs(at, file);
    }
    fclose(file);
    free(text);
    return 1;
}

/* Copies the key's value (the default when the file, section or key is missing) into the buffer, cut to its size,
   and returns its length. */
int GetPrivateProfileString(const char *section, const char *key, const char *def, char *buffer, int size, const char *path)
{
    char *text = load(path);
    const char *value = def ? def : "";
    const char *end = value + strlen(value);
    if (text)
    {
        struct lookup found = find(text, section, key);
        if (found.line)
        {
            value = found.value;
            while (value < found.line_end && isspace((unsigned char)*value))
                value++;
            end = trim_end(value, found.line_end);
        }
    }
    int count = 0;
    if (size > 0)
    {
        count = end - value < size - 1 ? (int)(end - value) : size - 1;
        memcpy(buffer, value, count);
        buffer[count] = '\0';
    }
    free(text);
    return count;
}
