#!/usr/bin/env python3
"""Stand-in for the DAX formatter web service (daxformatter.com); not the real service.

POST <any prefix>/api/daxformatter/DaxTextFormat with JSON {Dax, MaxLineLength, DecimalSeparator,
ListSeparator, SkipSpaceAfterFunctionName} answers {"formatted": "...", "errors": [{line, column,
message}]} (0-based). Own plain rules: a leading "=" is kept, on its own line; function names
(identifier + "(") upper-cased; MaxLineLength 1: a call with arguments puts one a line, 4 spaces
deeper a level (other values: calls on one line); strings, 'Table' names, [Column] references and
comments kept as written; VAR, RETURN start lines. Unbalanced brackets: an error, "formatted" empty.
Lines end with CR LF.
Usage: daxformatter.py [--port N]  (0 = a free port; prints the port first)
"""
import argparse, json
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

NL = "\r\n"
OPS = ("<=", ">=", "<>", "==", "&&", "||")
KEYWORDS = ("VAR", "RETURN")


class DaxError(Exception):
    def __init__(self, pos, msg):
        self.pos, self.msg = pos, msg


def tokenize(s, i, dec, lst):
    """Tokens (kind, text, pos); com = line comment."""
    toks, n = [], len(s)
    while i < n:
        c, start = s[i], i
        if c.isspace():
            i += 1
            continue
        if c in "\"'[":
            end = {"[": "]"}.get(c, c)
            i += 1
            while True:
                if i >= n:
                    raise DaxError(start, "Unterminated " + c)
                i += 1
                if s[i - 1] == end:
                    if s[i:i + 1] != end:
                        break
                    i += 1
            toks.append(("str" if c == '"' else "ref", s[start:i], start))
        elif s.startswith("//", i) or s.startswith("--", i):
            while i < n and s[i] not in "\r\n":
                i += 1
            toks.append(("com", s[start:i].rstrip(), start))
        elif s.startswith("/*", i):
            i = s.find("*/", i + 2) + 2
            if i < 2:
                raise DaxError(start, "Unterminated comment")
            toks.append(("ref", s[start:i], start))
        elif c.isdigit() or (c == dec and s[i + 1:i + 2].isdigit()):
            while i < n and (s[i].isdigit() or (s[i] == dec and dec != lst)):
                i += 1
            if s[i:i + 1] in ("e", "E") and (s[i + 1:i + 2].isdigit() or s[i + 1:i + 2] in ("+", "-")):
                i += 2
                while i < n and s[i].isdigit():
                    i += 1
            toks.append(("num", s[start:i], start))
        elif c.isalpha() or c == "_":
            while i < n and (s[i].isalnum() or s[i] in "_."):
                i += 1
            toks.append(("id", s[start:i], start))
        elif c == "]":
            raise DaxError(start, "Unexpected ']'")
        else:
            i += 2 if s[i:i + 2] in OPS else 1
            kind = "sep" if c == lst else "open" if c in "({" else "close" if c in ")}" else "op"
            toks.append((kind, s[start:i], start))
    return toks


def parse(toks):
    """Items: tokens, ("call", NAME, [args]), ("group", open, close, items)."""
    pos = 0

    def seq(closer, split):
        nonlocal pos
        args = [[]]
        while pos < len(toks):
            kind, text, p = tok = toks[pos]
            if kind == "close":
                if text != closer:
                    raise DaxError(p, "Unexpected '%s'" % text)
                return args
            pos += 1
            cur = args[-1]
            if kind == "sep" and split:
                args.append([])
            elif kind == "open":
                closing = ")" if text == "(" else "}"
                call = text == "(" and cur and cur[-1][0] == "id" and cur[-1][1].upper() not in KEYWORDS
                body = seq(closing, call)
                if pos >= len(toks):
                    raise DaxError(p, "Unmatched '%s'" % text)
                pos += 1
                if call:
                    cur[-1] = ("call", cur[-1][1].upper(), [] if body == [[]] else body)
                else:
                    cur.append(("group", text, closing, body[0]))
            else:
                cur.append(tok)
        return args

    return seq(None, False)[0]


def render(items, ind, opt):
    out, prev, unary = "", None, False
    for it in items:
        kind = it[0]
        keyword = kind == "id" and it[1].upper() in KEYWORDS
        if prev is None or (unary and not keyword):
            glue = ""
        elif prev[0] == "com" or keyword:
            glue = NL + " " * ind
        elif kind == "sep" or (kind == "ref" and it[1][0] == "[" and prev[0] in ("id", "ref")
                               and prev[2] + len(prev[1]) == it[2]):
            glue = ""
        else:
            glue = " "
        if kind == "call":
            piece = render_call(it[1], it[2], ind, opt)
        elif kind == "group":
            piece = it[1] + render(it[3], ind, opt) + it[2]
        else:
            piece = it[1].upper() if keyword else it[1]
        unary = kind == "op" and it[1] in "+-" and (prev is None or prev[0] in ("op", "sep") or
                                                    (prev[0] == "id" and prev[1].upper() in KEYWORDS))
        out += glue + piece
        prev = it
    return out + (NL + " " * ind if prev and prev[0] == "com" else "")


def render_call(name, args, ind, opt):
    head = name + ("" if opt["skip"] else " ") + "("
    if not args:
        return head + ")"
    flat = [render(a, ind, opt) for a in args]
    if opt["mll"] != 1 and not any("\n" in f for f in flat):
        pad = "" if opt["skip"] else " "
        return head + pad + (opt["sep"] + " ").join(flat) + pad + ")"
    inner, body = " " * (ind + 4), ""
    for k, a in enumerate(args):
        if k:
            body += (NL + inner if args[k - 1] and args[k - 1][-1][0] == "com" else "") + opt["sep"] + NL
        body += inner + render(a, ind + 4, opt).rstrip()
    return head + NL + body + NL + " " * ind + ")"


def format_dax(req):
    dax = str(req.get("Dax") or "")
    lst = req.get("ListSeparator") or ","
    opt = {"mll": req.get("MaxLineLength", 0), "skip": bool(req.get("SkipSpaceAfterFunctionName")), "sep": lst}
    start = len(dax) - len(dax.lstrip())
    eq = dax.startswith("=", start)
    try:
        toks = tokenize(dax, start + 1 if eq else start, req.get("DecimalSeparator") or ".", lst)
        body = render(parse(toks), 0, opt).rstrip()
    except DaxError as e:
        return {"formatted": "", "errors": [{"line": dax.count("\n", 0, e.pos),
                                             "column": e.pos - dax.rfind("\n", 0, e.pos) - 1, "message": e.msg}]}
    return {"formatted": ("=" + NL if eq else "") + body, "errors": []}


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def do_POST(self):
        data = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        if not self.path.split("?")[0].endswith("/api/daxformatter/DaxTextFormat"):
            return self.reply(404, {"message": "not found"})
        try:
            req = json.loads(data.decode("utf-8-sig"))
        except ValueError:
            return self.reply(400, {"message": "body is not JSON"})
        self.reply(200, format_dax(req if isinstance(req, dict) else {}))

    def reply(self, code, obj):
        body = json.dumps(obj).encode("utf-8")
        self.send_response(code)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, *args):
        pass


if __name__ == "__main__":
    ap = argparse.ArgumentParser()
    ap.add_argument("--port", type=int, default=0)
    srv = ThreadingHTTPServer(("127.0.0.1", ap.parse_args().port), Handler)
    print(srv.server_address[1], flush=True)
    srv.serve_forever()
