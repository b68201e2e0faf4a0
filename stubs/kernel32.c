/* Stand-in for the two profile functions of Windows' kernel32 that QuavoVex.IniFile calls, which
   Mono lacks. Built as libkernel32.so beside the exe, where Mono looks for "kernel32". It reads and
   writes real INI files: sections in [brackets], key=value lines, names matched without case. */
#define _GNU_SOURCE
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>

/* The callers build paths with backslashes. */
static void unix_path(const char *in, char *out, size_t n) {
    size_t i;
    for (i = 0; in[i] && i + 1 < n; i++)
        out[i] = in[i] == '\\' ? '/' : in[i];
    out[i] = 0;
}

static char *trim(char *s) {
    char *e;
    while (isspace((unsigned char)*s)) s++;
    e = s + strlen(s);
    while (e > s && isspace((unsigned char)e[-1])) *--e = 0;
    return s;
}

/* Returns 1 for a "[name]" line and sets *is_section to whether it names section. */
static int header(const char *line, const char *section, int *is_section) {
    char copy[4096], *s, *e;
    snprintf(copy, sizeof copy, "%s", line);
    s = trim(copy);
    if (*s != '[' || !(e = strchr(s, ']'))) return 0;
    *e = 0;
    *is_section = !strcasecmp(trim(s + 1), section);
    return 1;
}

/* Returns 1 when line is "key=value", and copies the value. */
static int keyline(const char *line, const char *key, char *value, size_t n) {
    char copy[4096], *eq;
    snprintf(copy, sizeof copy, "%s", line);
    if (!(eq = strchr(copy, '='))) return 0;
    *eq = 0;
    if (strcasecmp(trim(copy), key)) return 0;
    snprintf(value, n, "%s", trim(eq + 1));
    return 1;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *ret, int size, const char *file) {
    char path[4096], line[4096], found[4096];
    const char *value = def ? def : "";
    int in = 0;
    FILE *f;
    if (size <= 0) return 0;
    unix_path(file, path, sizeof path);
    if ((f = fopen(path, "r"))) {
        while (fgets(line, sizeof line, f)) {
            if (header(line, section, &in)) continue;
            if (in && keyline(line, key, found, sizeof found)) {
                value = found;
                break;
            }
        }
        fclose(f);
    }
    snprintf(ret, size, "%s", value);
    return (int)strlen(ret);
}

/* Replaces the key's line in the section, adds it at the section's end, or adds the section. */
long WritePrivateProfileString(const char *section, const char *key, const char *val, const char *file) {
    char path[4096], line[4096], old[4096];
    char *out = NULL;
    size_t outlen = 0;
    int in = 0, seen = 0, done = 0, is_header;
    FILE *f, *mem = open_memstream(&out, &outlen);
    unix_path(file, path, sizeof path);
    if ((f = fopen(path, "r"))) {
        while (fgets(line, sizeof line, f)) {
            is_header = header(line, section, &in);
            if (in) seen = 1;
            if (!done && seen && is_header && !in) {
                fprintf(mem, "%s=%s\n", key, val);
                done = 1;
            }
            if (!done && in && !is_header && keyline(line, key, old, sizeof old)) {
                fprintf(mem, "%s=%s\n", key, val);
                done = 1;
                continue;
            }
            fputs(line, mem);
        }
        fclose(f);
    }
    if (!done) {
        if (outlen > 0 && out[outlen - 1] != '\n') fputc('\n', mem);
        if (!seen) fprintf(mem, "[%s]\n", section);
        fprintf(mem, "%s=%s\n", key, val);
    }
    fclose(mem);
    if (!(f = fopen(path, "w"))) {
        free(out);
        return 0;
    }
    fwrite(out, 1, outlen, f);
    fclose(f);
    free(out);
    return 1;
}
