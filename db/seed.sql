-- What no page can create but the site needs: its settings, the forum's classifieds and boards,
-- the products and the goods they sell.
SET NAMES utf8mb4;

INSERT INTO config (id, name, value) VALUES
  (1, 'forumname', '网上商务论坛'),
  (2, 'registerscore', '10'),
  (3, 'issuescore', '2'),
  (4, 'replyscore', '1'),
  (5, 'perloginscore', '1'),
  (6, '~/OtherPub/Periodical.htm', ''),
  (7, 'companycount_jxc', '0'),
  (8, 'companycount_eshop', '0'),
  (9, 'compnaycount_crm', '0'),
  (10, 'sysNewInform', '');

INSERT INTO classified (id, name) VALUES (1, '公告'), (2, '产品讨论');
INSERT INTO board (id, classifiedid, name, sequencenum) VALUES
  (11, 1, '网站公告', 1),
  (21, 2, '在线进销存', 2),
  (22, 2, '在线CRM', 3);

INSERT INTO product (id, name, enabled, tryenabled, orderindex, loginurl) VALUES
  (1, '在线进销存G3', 1, 1, 1, 'http://localhost/products/g3/Login.gspx'),
  (2, '在线进销存G5', 1, 1, 2, 'http://localhost/products/g5/Login.gspx'),
  (3, '在线CRM E3', 1, 1, 3, 'http://localhost/products/crme3/Login.gspx'),
  (4, '在线CRM E5', 1, 0, 4, 'http://localhost/products/crme5/Login.gspx'),
  (5, '在线进销存G3网店版', 1, 1, 5, 'http://localhost/products/g3eshop/Login.gspx'),
  (6, '旺店助手', 1, 0, 6, 'http://localhost/products/eshop0/Login.gspx'),
  (7, '在线进销存G5网店版', 1, 0, 7, 'http://localhost/products/g5eshop/Login.gspx');

INSERT INTO goods (id, productid, companytype, name, goodstype, price, realqty, remark) VALUES
  (101, 0, 0, '发票', 'invoice', 10, 0, '邮寄发票'),
  (1001, 1, 1, 'G3 一年服务', 'service', 600, 1, ''),
  (1002, 1, 1, 'G3 短信100条', 'sms', 10, 100, ''),
  (2001, 2, 1, 'G5 一年服务', 'service', 1200, 1, ''),
  (3001, 3, 1, 'CRM E3 一年服务', 'service', 500, 1, ''),
  (4001, 4, 1, 'CRM E5 一年服务', 'service', 900, 1, ''),
  (5001, 5, 1, 'G3网店版 一年服务', 'service', 800, 1, ''),
  (6001, 6, 1, '旺店助手 一年服务', 'service', 300, 1, ''),
  (7001, 7, 1, 'G5网店版 一年服务', 'service', 1500, 1, '');
