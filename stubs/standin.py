#!/usr/bin/env python3
"""Stand-in, for local runs and tests only, for the three servers the back end calls and that
cannot be reached here: the search feed (search.twitter.com/search.atom), the author image host
and the AppWS registration service (SOAP 1.1). The back end reaches it through the .NET proxy
setting, so it answers by path whatever host a request names.

Usage: python3 stubs/standin.py [port]   (listens on 127.0.0.1, port 8123 when none is given)
  POST /post          form fields user, text: stores a post, answers its id
  GET  /search.atom   q, tag, since_id: Atom feed of the stored posts, newest first
  GET  /images/...    a blank placeholder PNG
  POST /AppWS.asmx    RegisterAppInstance: keeps and prints appName and info
  GET  /AppWS.asmx    lists what was registered
"""
import re
import struct
import sys
import threading
import zlib
from datetime import datetime, timezone
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, quote, urlsplit
from xml.etree import ElementTree
from xml.sax.saxutils import escape, quoteattr

ATOM = "http://www.w3.org/2005/Atom"
TEMPURI = "http://tempuri.org/"
IMAGE_SIZE = 48

posts = []
registrations = []
lock = threading.Lock()


def placeholder_png(size):
    """A white size x size RGB PNG."""
    def chunk(kind, data):
        return struct.pack(">I", len(data)) + kind + data + struct.pack(">I", zlib.crc32(kind + data))
    rows = b"".join(b"\0" + b"\xff" * (3 * size) for _ in range(size))
    header = struct.pack(">IIBBBBB", size, size, 8, 2, 0, 0, 0)
    return b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", header) + chunk(b"IDAT", zlib.compress(rows)) + chunk(b"IEND", b"")


PNG = placeholder_png(IMAGE_SIZE)


def fields(query):
    """The first value of each field of a query string or form body."""
    return {k: v[0] for k, v in parse_qs(query, keep_blank_values=True).items()}


def stamp(time):
    return time.strftime("%Y-%m-%dT%H:%M:%SZ")


def words(text):
    return re.findall(r"#?\w+", text.lower())


def matches(post, q, tag, since_id):
    held = words(post["text"])
    if since_id and post["id"] <= int(since_id):
        return False
    if tag and "#" + tag.lower() not in held:
        return False
    return all(word in held for word in q.lower().split())


def entry(post, own):
    """One Atom entry: id, times, text, author (uri ending in /user) and image link."""
    published = stamp(post["time"])
    user = quote(post["user"])
    return ("<entry><id>tag:search,2008:%d</id><published>%s</published><updated>%s</updated>"
            "<title>%s</title><link rel=\"image\" href=\"%s/images/%s.png\"/>"
            "<author><name>%s</name><uri>%s/%s</uri></author></entry>"
            % (post["id"], published, published, escape(post["text"]), own, user, escape(post["user"]), own, user))


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def log_message(self, format, *args):
        pass

    def answer(self, status, content_type, body):
        if isinstance(body, str):
            body = body.encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def read_body(self):
        return self.rfile.read(int(self.headers.get("Content-Length", 0)))

    def route(self):
        url = urlsplit(self.path)
        return url.path, fields(url.query)

    def do_GET(self):
        path, params = self.route()
        if path == "/search.atom":
            self.search(params)
        elif path.startswith("/images/"):
            self.answer(200, "image/png", PNG)
        elif path == "/AppWS.asmx":
            with lock:
                items = "".join("<registration appName=%s>%s</registration>" % (quoteattr(name), escape(info))
                                for name, info in registrations)
            self.answer(200, "text/xml; charset=utf-8", "<registrations>%s</registrations>" % items)
        else:
            self.answer(404, "text/plain", "not found")

    def do_POST(self):
        path, _ = self.route()
        body = self.read_body()
        if path == "/post":
            form = fields(body.decode("utf-8"))
            with lock:
                post = {"id": len(posts) + 1, "user": form.get("user", ""), "text": form.get("text", ""),
                        "time": datetime.now(timezone.utc)}
                posts.append(post)
            self.answer(200, "text/plain", str(post["id"]))
        elif path == "/AppWS.asmx":
            self.register(body)
        else:
            self.answer(404, "text/plain", "not found")

    def search(self, params):
        q, tag, since_id = params.get("q", ""), params.get("tag", ""), params.get("since_id", "")
        if not q and not tag:
            self.answer(400, "text/plain", "q or tag is required")
            return
        own = "http://%s:%d" % self.server.server_address
        with lock:
            found = [p for p in reversed(posts) if matches(p, q, tag, since_id)]
        now = stamp(datetime.now(timezone.utc))
        entries = "".join(entry(p, own) for p in found)
        feed = ("<?xml version=\"1.0\" encoding=\"utf-8\"?><feed xmlns=\"%s\"><id>tag:search,2008:search</id>"
                "<title>search</title><updated>%s</updated>%s</feed>" % (ATOM, now, entries))
        self.answer(200, "application/atom+xml; charset=utf-8", feed)

    def register(self, body):
        call = ElementTree.fromstring(body).find(".//{%s}RegisterAppInstance" % TEMPURI)
        name = call.findtext("{%s}appName" % TEMPURI, "")
        info = call.findtext("{%s}info" % TEMPURI, "")
        with lock:
            registrations.append((name, info))
        print("registered %s:\n%s" % (name, info), flush=True)
        self.answer(200, "text/xml; charset=utf-8",
                    "<?xml version=\"1.0\" encoding=\"utf-8\"?>"
                    "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                    "<RegisterAppInstanceResponse xmlns=\"%s\"/></soap:Body></soap:Envelope>" % TEMPURI)


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 8123
    server = ThreadingHTTPServer(("127.0.0.1", port), Handler)
    print("stand-in listening on 127.0.0.1:%d" % port, flush=True)
    server.serve_forever()
