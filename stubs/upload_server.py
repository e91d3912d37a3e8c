#!/usr/bin/env python3
"""STAND-IN for the upload service and its object storage, which are not on this machine.

Usage: upload_server.py PORT STORAGE_DIR

One server on 127.0.0.1:PORT answers what DsUploadUtil sends:
  GET  /uploadres/getOssInfo    headers ID (key id) and bucket
  POST /uploadres/getSignature  form fields policy_pre, policy_next; answers headers Signature
                                (base64 HMAC-SHA1 of policy_pre + DateTime + policy_next with a
                                secret made at start) and DateTime (the date it signed)
  any other POST                a form post: answers "size=<bytes>;md5=<hex>" of the posted body
Requests whose host is <bucket>.<anything> go to the object storage: each PUT/POST is checked
against `Authorization: OSS <id>:<signature>` recomputed from the method, Content-MD5,
Content-Type, Date, the x-oss-* headers, /<bucket>/<object> and the sub-resource; a wrong one
gets 403. PUT stores the bytes as STORAGE_DIR/<bucket>/<object> and answers the MD5 as ETag;
POST ?uploads, PUT ?partNumber=&uploadId= and POST ?uploadId= make a multipart upload.
The bucket host does not resolve: callers reach it with http_proxy=http://127.0.0.1:PORT, so
this server also takes proxy requests with an absolute URI.
"""
import base64, email.utils, hashlib, hmac, os, sys, uuid
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

KEY_ID, BUCKET, SECRET = "ds-key-id", "dsbucket", os.urandom(20)
SUB_RESOURCES = ("partNumber", "uploadId", "uploads")


def sign(text):
    return base64.b64encode(hmac.new(SECRET, text.encode("utf-8"), hashlib.sha1).digest()).decode()


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def answer(self, code, body=b"", headers=None):
        self.send_response(code)
        for name, value in (headers or {}).items():
            self.send_header(name, value)
        self.send_header("Content-Length", str(len(body)))
        self.send_header("Connection", "close")
        self.end_headers()
        self.wfile.write(body)
        self.close_connection = True

    def body(self):
        return self.rfile.read(int(self.headers.get("Content-Length") or 0))

    def route(self):
        url = urlsplit(self.path)
        host = (url.hostname or self.headers.get("Host", "")).split(":")[0]
        return host, url.path, url.query

    def do_GET(self):
        host, path, _ = self.route()
        if path == "/uploadres/getOssInfo":
            return self.answer(200, b"ok", {"ID": KEY_ID, "bucket": BUCKET})
        self.answer(404)

    def do_POST(self):
        host, path, query = self.route()
        if host.startswith(BUCKET + "."):
            return self.storage(path, query)
        data = self.body()
        if path == "/uploadres/getSignature":
            form = parse_qs(data.decode("utf-8"), keep_blank_values=True)
            date = email.utils.formatdate(usegmt=True)
            signature = sign(form["policy_pre"][0] + date + form["policy_next"][0])
            return self.answer(200, b"ok", {"Signature": signature, "DateTime": date})
        self.answer(200, ("size=%d;md5=%s" % (len(data), hashlib.md5(data).hexdigest())).encode())

    def do_PUT(self):
        host, path, query = self.route()
        if not host.startswith(BUCKET + "."):
            return self.answer(404)
        self.storage(path, query)

    def storage(self, path, query):
        params = parse_qs(query, keep_blank_values=True)
        resource = "/%s%s" % (BUCKET, path)
        subs = sorted(k for k in params if k in SUB_RESOURCES)
        if subs:
            resource += "?" + "&".join(k + ("=" + params[k][0] if params[k][0] else "") for k in subs)
        oss = "".join("%s:%s\n" % (k.lower(), v) for k, v in sorted(self.headers.items(), key=lambda h: h[0].lower())
                      if k.lower().startswith("x-oss-"))
        expected = "\n".join([self.command, self.headers.get("Content-MD5", ""),
                              self.headers.get("Content-Type", ""), self.headers.get("Date", "")]) + "\n" + oss + resource
        data = self.body()
        if self.headers.get("Authorization") != "OSS %s:%s" % (KEY_ID, sign(expected)):
            return self.answer(403, b"<Error><Code>SignatureDoesNotMatch</Code></Error>")
        parts = os.path.join(STORAGE, ".uploads")
        if "uploads" in params:
            upload_id = uuid.uuid4().hex
            os.makedirs(os.path.join(parts, upload_id))
            return self.answer(200, ("<InitiateMultipartUploadResult><UploadId>%s</UploadId>"
                                     "</InitiateMultipartUploadResult>" % upload_id).encode())
        if "partNumber" in params:
            with open(os.path.join(parts, params["uploadId"][0], params["partNumber"][0]), "wb") as f:
                f.write(data)
            return self.answer(200, headers={"ETag": '"%s"' % hashlib.md5(data).hexdigest().upper()})
        if "uploadId" in params:
            folder = os.path.join(parts, params["uploadId"][0])
            completion, data = data, b""
            for part in ET.fromstring(completion).iter("Part"):
                with open(os.path.join(folder, part.findtext("PartNumber")), "rb") as f:
                    data += f.read()
        target = os.path.join(STORAGE, BUCKET, path.lstrip("/"))
        os.makedirs(os.path.dirname(target), exist_ok=True)
        with open(target, "wb") as f:
            f.write(data)
        etag = '"%s"' % hashlib.md5(data).hexdigest().upper()
        body = ("<CompleteMultipartUploadResult><ETag>%s</ETag></CompleteMultipartUploadResult>" % etag).encode()
        self.answer(200, body if "uploadId" in params else b"", {"ETag": etag})


if __name__ == "__main__":
    STORAGE = os.path.abspath(sys.argv[2])
    os.makedirs(STORAGE, exist_ok=True)
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
