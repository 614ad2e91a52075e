/*
 * Stands in for the Windows kernel32 profile-file (.ini) calls on Linux, where Mono resolves
 * DllImport("kernel32") to libkernel32.so: GetPrivateProfileString, GetPrivateProfileInt and
 * WritePrivateProfileString. Sections and keys match without regard to case; backslashes in
 * paths are read as '/'. Strings arrive as UTF-8 (Mono's marshalling of ANSI strings).
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

static char *unix_path(const char *path)
{
    char *p = strdup(path ? path : "");
    for (char *c = p; *c; c++)
        if (*c == '\\')
            *c = '/';
    return p;
}

static char *read_all(const char *path, size_t *len)
{
    FILE *f = fopen(path, "rb");
    if (!f)
        return NULL;
    fseek(f, 0, SEEK_END);
    long n = ftell(f);
    fseek(f, 0, SEEK_SET);
    char *buf = malloc((size_t)n + 1);
    size_t got = fread(buf, 1, (size_t)n, f);
    fclose(f);
    buf[got] = 0;
    *len = got;
    return buf;
}

/* Trims spaces and tabs at both ends, in place; returns the start. */
static char *trim(char *s)
{
    while (*s == ' ' || *s == '\t')
        s++;
    char *e = s + strlen(s);
    while (e > s && (e[-1] == ' ' || e[-1] == '\t' || e[-1] == '\r' || e[-1] == '\n'))
        *--e = 0;
    return s;
}

/* Line-by-line scan; fills value (malloc'd) when section/key is found. */
static char *find_value(const char *text, const char *section, const char *key)
{
    int in_section = 0;
    const char *line = text;
    while (line && *line) {
        const char *nl = strchr(line, '\n');
        size_t n = nl ? (size_t)(nl - line) : strlen(line);
        char *copy = strndup(line, n);
        char *t = trim(copy);
        if (*t == '[') {
            char *end = strchr(t, ']');
            if (end) {
                *end = 0;
                in_section = strcasecmp(trim(t + 1), section) == 0;
            }
        } else if (in_section && *t != ';') {
            char *eq = strchr(t, '=');
            if (eq) {
                *eq = 0;
                if (strcasecmp(trim(t), key) == 0) {
                    char *v = strdup(trim(eq + 1));
                    free(copy);
                    return v;
                }
            }
        }
        free(copy);
        line = nl ? nl + 1 : NULL;
    }
    return NULL;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *ret, int size, const char *file)
{
    if (!ret || size <= 0)
        return 0;
    char *path = unix_path(file);
    size_t len = 0;
    char *text = read_all(path, &len);
    char *value = (text && section && key) ? find_value(text, section, key) : NULL;
    const char *src = value ? value : (def ? def : "");
    int n = (int)strlen(src);
    if (n > size - 1)
        n = size - 1;
    memcpy(ret, src, (size_t)n);
    ret[n] = 0;
    free(value);
    free(text);
    free(path);
    return n;
}

unsigned int GetPrivateProfileInt(const char *section, const char *key, int def, const char *file)
{
    char buf[64];
    GetPrivateProfileString(section, key, "", buf, sizeof buf, file);
    char *t = trim(buf);
    if (!*t || !(isdigit((unsigned char)*t) || *t == '-'))
        return (unsigned int)def;
    return (unsigned int)strtol(t, NULL, 10);
}

/* Rewrites the file with key=value set in section (key removed when value is NULL). */
int WritePrivateProfileString(const char *section, const char *key, const char *value, const char *file)
{
    if (!section || !key)
        return 0;
    char *path = unix_path(file);
    size_t len = 0;
    char *text = read_all(path, &len);
    if (!text) {
        text = strdup("");
        len = 0;
    }
    size_t cap = len + strlen(section) + strlen(key) + (value ? strlen(value) : 0) + 16;
    char *out = malloc(cap);
    size_t o = 0;
    int in_section = 0, found_section = 0, done = 0;
    const char *line = text;
    while (*line) {
        const char *nl = strchr(line, '\n');
        size_t n = nl ? (size_t)(nl - line + 1) : strlen(line);
        char *copy = strndup(line, n);
        char *t = trim(copy);
        int skip = 0;
        if (*t == '[') {
            if (in_section && !done && value) {
                o += (size_t)sprintf(out + o, "%s=%s\r\n", key, value);
                done = 1;
            }
            char *end = strchr(t, ']');
            if (end) {
                *end = 0;
                in_section = strcasecmp(trim(t + 1), section) == 0;
                found_section |= in_section;
            }
        } else if (in_section && !done) {
            char *eq = strchr(t, '=');
            if (eq) {
                *eq = 0;
                if (strcasecmp(trim(t), key) == 0) {
                    skip = 1;
                    if (value)
                        o += (size_t)sprintf(out + o, "%s=%s\r\n", key, value);
                    done = 1;
                }
            }
        }
        free(copy);
        if (!skip) {
            memcpy(out + o, line, n);
            o += n;
            if (!nl) {
                memcpy(out + o, "\r\n", 2);
                o += 2;
            }
        }
        line += n;
    }
    if (!done && value) {
        if (!found_section)
            o += (size_t)sprintf(out + o, "[%s]\r\n", section);
        o += (size_t)sprintf(out + o, "%s=%s\r\n", key, value);
    }
    FILE *f = fopen(path, "wb");
    int ok = f != NULL;
    if (f) {
        ok = fwrite(out, 1, o, f) == o;
        fclose(f);
    }
    free(out);
    free(text);
    free(path);
    return ok;
}
