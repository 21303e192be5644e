/*
 * Stand-in for kernel32's GetPrivateProfileString / WritePrivateProfileString (Windows only).
 * Reads and writes INI files the way those two functions do, so that TWLogging.IniFile runs
 * under Mono unchanged. GartaVex.exe.config maps the "kernel32" imports onto this library.
 * Names of sections and keys match without regard to case; values are trimmed and lose one
 * pair of surrounding quotes; '\' in a path is taken as a directory separator.
 */
#include <ctype.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static char *fix_path(const char *path)
{
    char *p = strdup(path), *c;
    for (c = p; *c; c++)
        if (*c == '\\') *c = '/';
    return p;
}

/* Whole file as one string, NULL when it can't be read. */
static char *read_file(const char *path)
{
    char *fixed = fix_path(path), *buf;
    FILE *f = fopen(fixed, "rb");
    long n;
    free(fixed);
    if (!f) return NULL;
    fseek(f, 0, SEEK_END);
    n = ftell(f);
    fseek(f, 0, SEEK_SET);
    buf = malloc(n + 1);
    n = (long)fread(buf, 1, n, f);
    buf[n] = 0;
    fclose(f);
    return buf;
}

/* Trimmed copy of [s, e) into out (size bytes). */
static void trim_copy(const char *s, const char *e, char *out, size_t size)
{
    size_t n;
    while (s < e && isspace((unsigned char)*s)) s++;
    while (e > s && isspace((unsigned char)e[-1])) e--;
    n = (size_t)(e - s);
    if (n >= size) n = size - 1;
    memcpy(out, s, n);
    out[n] = 0;
}

/* Walks the lines of text; for each line tells its section (for key lines) and trimmed name. */
typedef struct { const char *start, *end, *next; int is_section; char name[1024]; const char *eq; } line_t;

static int next_line(const char **pos, line_t *l)
{
    const char *s = *pos, *e, *c;
    if (!*s) return 0;
    e = strchr(s, '\n');
    l->next = e ? e + 1 : s + strlen(s);
    if (!e) e = l->next;
    if (e > s && e[-1] == '\r') e--;
    l->start = s;
    l->end = e;
    l->is_section = 0;
    l->eq = NULL;
    l->name[0] = 0;
    while (s < e && isspace((unsigned char)*s)) s++;
    if (s < e && *s == '[') {
        for (c = s + 1; c < e && *c != ']'; c++);
        trim_copy(s + 1, c, l->name, sizeof l->name);
        l->is_section = 1;
    } else if (s < e && *s != ';') {
        for (c = s; c < e && *c != '='; c++);
        if (c < e) {
            trim_copy(s, c, l->name, sizeof l->name);
            l->eq = c;
        }
    }
    *pos = l->next;
    return 1;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *ret, int size, const char *path)
{
    char *text = read_file(path);
    const char *pos = text, *found_s = NULL, *found_e = NULL;
    int in_section = 0;
    line_t l;
    size_t n;

    if (size <= 0) { free(text); return 0; }
    while (text && next_line(&pos, &l)) {
        if (l.is_section) in_section = strcasecmp(l.name, section) == 0;
        else if (in_section && l.eq && strcasecmp(l.name, key) == 0) {
            found_s = l.eq + 1;
            found_e = l.end;
            break;
        }
    }
    if (found_s) {
        trim_copy(found_s, found_e, ret, size);
        n = strlen(ret);
        if (n >= 2 && (ret[0] == '"' || ret[0] == '\'') && ret[n - 1] == ret[0]) {
            memmove(ret, ret + 1, n - 2);
            ret[n - 2] = 0;
        }
    } else {
        trim_copy(def ? def : "", def ? def + strlen(def) : "", ret, size);
    }
    free(text);
    return (int)strlen(ret);
}

int64_t WritePrivateProfileString(const char *section, const char *key, const char *value, const char *path)
{
    char *text = read_file(path), *fixed;
    const char *pos, *insert_at = NULL, *replace_s = NULL, *replace_e = NULL;
    int in_section = 0;
    line_t l;
    FILE *f;

    if (!text) text = strdup("");
    pos = text;
    while (next_line(&pos, &l)) {
        if (l.is_section) {
            if (in_section) break;
            in_section = strcasecmp(l.name, section) == 0;
            if (in_section) insert_at = l.next;
        } else if (in_section) {
            if (l.eq && strcasecmp(l.name, key) == 0) {
                replace_s = l.start;
                replace_e = l.next;
                break;
            }
            if (l.start != l.end) insert_at = l.next;
        }
    }

    fixed = fix_path(path);
    f = fopen(fixed, "wb");
    free(fixed);
    if (!f) { free(text); return 0; }
    if (replace_s) {
        fwrite(text, 1, replace_s - text, f);
        fprintf(f, "%s=%s\r\n", key, value);
        fputs(replace_e, f);
    } else if (insert_at) {
        fwrite(text, 1, insert_at - text, f);
        if (insert_at > text && insert_at[-1] != '\n') fputs("\r\n", f);
        fprintf(f, "%s=%s\r\n", key, value);
        fputs(insert_at, f);
    } else {
        fputs(text, f);
        if (*text && text[strlen(text) - 1] != '\n') fputs("\r\n", f);
        fprintf(f, "[%s]\r\n%s=%s\r\n", section, key, value);
    }
    fclose(f);
    free(text);
    return 1;
}
