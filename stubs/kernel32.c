/*
 * Stand-in for kernel32's profile-string calls (GetPrivateProfileString and
 * WritePrivateProfileString), which Linux lacks. Built into libkernel32.so beside
 * DalnoTia.exe; Mono loads it for [DllImport("kernel32")]. It reads and writes real INI
 * files: section and key names match without regard to case, values are trimmed.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

static char *read_file(const char *path, long *len)
{
    FILE *f = fopen(path, "rb");
    if (!f) return NULL;
    fseek(f, 0, SEEK_END);
    *len = ftell(f);
    fseek(f, 0, SEEK_SET);
    char *text = malloc(*len + 1);
    *len = (long)fread(text, 1, *len, f);
    text[*len] = 0;
    fclose(f);
    return text;
}

/* Trims [*b, *e) of blanks; returns the trimmed length. */
static long trim(const char **b, const char **e)
{
    while (*b < *e && isspace((unsigned char)**b)) (*b)++;
    while (*e > *b && isspace((unsigned char)(*e)[-1])) (*e)--;
    return *e - *b;
}

static int same(const char *b, long n, const char *name)
{
    return name && (long)strlen(name) == n && strncasecmp(b, name, n) == 0;
}

/* One line of the file: [b, e) without its line ending; next is where the next line starts. */
typedef struct { const char *b, *e, *next; } line_t;

static int next_line(const char **p, line_t *l)
{
    if (!**p) return 0;
    l->b = *p;
    l->e = strchr(*p, '\n');
    if (!l->e) l->e = *p + strlen(*p);
    l->next = *l->e ? l->e + 1 : l->e;
    *p = l->next;
    return 1;
}

/* Section name of a "[name]" line into [*b, *e); 0 when the line is no section header. */
static int section_of(line_t *l, const char **b, const char **e)
{
    const char *s = l->b, *t = l->e;
    trim(&s, &t);
    if (t - s < 2 || *s != '[' || t[-1] != ']') return 0;
    *b = s + 1; *e = t - 1;
    trim(b, e);
    return 1;
}

/* Key and value of a "key=value" line; 0 when the line holds none. */
static int key_of(line_t *l, const char **kb, const char **ke, const char **vb, const char **ve)
{
    const char *eq = memchr(l->b, '=', l->e - l->b);
    if (!eq || *l->b == ';' || *l->b == '#') return 0;
    *kb = l->b; *ke = eq; *vb = eq + 1; *ve = l->e;
    trim(kb, ke); trim(vb, ve);
    return 1;
}

/* Appends [b, e) and a zero to a double-zero-terminated list of names in out. */
static void add_name(char *out, int size, long *used, const char *b, long n)
{
    if (*used + n + 2 > size) n = size - *used - 2;
    if (n < 0) return;
    memcpy(out + *used, b, n);
    *used += n;
    out[(*used)++] = 0;
    out[*used] = 0;
}

unsigned GetPrivateProfileString(const char *section, const char *key, const char *def,
                                 char *out, int size, const char *path)
{
    long len, used = 0;
    char *text = read_file(path, &len);
    const char *p = text, *b, *e, *vb, *ve, *value = def ? def : "";
    long value_len = strlen(value);
    int in_section = 0;
    line_t l;
    if (size <= 0) { free(text); return 0; }
    out[0] = 0;
    if (size > 1) out[1] = 0;
    while (text && next_line(&p, &l)) {
        if (section_of(&l, &b, &e)) {
            in_section = section && same(b, e - b, section);
            if (!section) add_name(out, size, &used, b, e - b);
        } else if (in_section && key_of(&l, &b, &e, &vb, &ve)) {
            if (!key) add_name(out, size, &used, b, e - b);
            else if (same(b, e - b, key)) { value = vb; value_len = ve - vb; break; }
        }
    }
    if (section && key) {
        if (value_len > size - 1) value_len = size - 1;
        memmove(out, value, value_len);
        out[value_len] = 0;
        used = value_len;
    }
    free(text);
    return used;
}

int WritePrivateProfileString(const char *section, const char *key, const char *value, const char *path)
{
    long len;
    char *text = read_file(path, &len);
    const char *p, *b, *e, *vb, *ve, *cut = NULL, *resume = NULL;
    int in_section = 0;
    line_t l;
    if (!text) { text = calloc(1, 1); len = 0; }
    for (p = text; next_line(&p, &l);) {
        if (section_of(&l, &b, &e)) {
            if (in_section) break;
            in_section = same(b, e - b, section);
            if (in_section) cut = resume = l.next;
        } else if (in_section && key_of(&l, &b, &e, &vb, &ve)) {
            cut = l.next;
            resume = l.next;
            if (same(b, e - b, key)) { cut = l.b; resume = l.e; break; }
        }
    }
    FILE *f = fopen(path, "wb");
    if (!f) { free(text); return 0; }
    if (cut) {
        /* Replace the key's line, or add the key after the section's last key. */
        fwrite(text, 1, cut - text, f);
        if (cut > text && cut[-1] != '\n') fputc('\n', f);
        fprintf(f, "%s=%s%s", key, value ? value : "", resume == cut ? "\n" : "");
        fputs(resume, f);
    } else {
        fputs(text, f);
        if (len > 0 && text[len - 1] != '\n') fputc('\n', f);
        fprintf(f, "[%s]\n%s=%s\n", section, key, value ? value : "");
    }
    free(text);
    return fclose(f) == 0;
}
